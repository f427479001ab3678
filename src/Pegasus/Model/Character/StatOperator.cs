/*
 * Ways a stat change is applied. Add, Expression, Set and AddExpression each have a Permanent
 * counterpart, for example Add 1 and AddPermanent 4.
 */
namespace Pegasus.Model.Character
{
    public enum StatOperator
    {
        None = 0,
        Add = 1,
        Expression = 2,
        Set = 3,
        AddPermanent = 4,
        ExpressionPermanent = 5,
        SetPermanent = 6,
        AddExpression = 7,
        AddExpressionPermanent = 8,
    }
}
