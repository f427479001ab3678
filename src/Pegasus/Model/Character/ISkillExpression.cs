/*
 * Turns a skill context into a FixedPoint value through Evaluate.
 */
using Brivatec.Sdk.Math;

namespace Pegasus.Model.Character
{
    public interface ISkillExpression
    {
        FixedPoint Evaluate(ISkillContext context);
    }
}
