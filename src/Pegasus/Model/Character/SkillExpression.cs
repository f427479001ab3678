/*
 * Builds and evaluates small arithmetic and logic trees over FixedPoint values for skill
 * conditions. Load finds a row by id in a SkillExpressionsList and reads its operator. LoadField
 * turns each operand's target/field/value triple into a node, recursing into Load when an operand
 * names another row. Leaves are constants or stat lookups on the context's user or target, and
 * comparisons and logic nodes return 1 or 0. EvaluateBoolean and EvaluateFixedPoint run a tree
 * with a fallback value, and the Create methods build trees directly in code.
 */
using Brivatec.Sdk.Math;

namespace Pegasus.Model.Character
{
    public class SkillExpression
    {
        public FixedPoint LeftTarget;
        public FixedPoint LeftField;
        public FixedPoint LeftValue;
        public FixedPoint Op;
        public FixedPoint RightTarget;
        public FixedPoint RightField;
        public FixedPoint RightValue;

        /// <summary>
        /// Id of the expression.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Determines is this expression is active.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Arithmetic negation of the single child; a child yielding 4 gives -4.
        /// </summary>
        protected class UnaryNegate : UnaryOp
        {
            public UnaryNegate(ISkillExpression right)
                : base(right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return -Right.Evaluate(context);
            }
        }

        /// <summary>
        /// Logical not in the 1/0 convention: any nonzero child value, such as 2.5 or -1, gives 0,
        /// and exactly zero gives 1.
        /// </summary>
        protected class UnaryNot : UnaryOp
        {
            public UnaryNot(ISkillExpression right)
                : base(right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                // Casting 0 to FixedPoint makes this a FixedPoint comparison; the int results 0
                // and 1 are converted back to FixedPoint on return.
                return Right.Evaluate(context) != (FixedPoint)0 ? 0 : 1;
            }
        }

        /// <summary>
        /// Left is evaluated before right, and both are always evaluated.
        /// </summary>
        protected class BinaryAdd : BinaryOp
        {
            public BinaryAdd(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return Left.Evaluate(context) + Right.Evaluate(context);
            }
        }

        protected class BinarySubtract : BinaryOp
        {
            public BinarySubtract(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return Left.Evaluate(context) - Right.Evaluate(context);
            }
        }

        protected class BinaryMultiply : BinaryOp
        {
            public BinaryMultiply(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return Left.Evaluate(context) * Right.Evaluate(context);
            }
        }

        /// <summary>
        /// Division guarded against a zero divisor. The right side is evaluated first, and if it is
        /// zero the left side is never evaluated, so 7 / 0 yields 0.
        /// </summary>
        protected class BinaryDivide : BinaryOp
        {
            public BinaryDivide(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                var divisor = Right.Evaluate(context);

                if (divisor == 0)
                {
                    // Returning the divisor here returns zero, the same result Modulo gives for a
                    // zero divisor.
                    return divisor;
                }

                return Left.Evaluate(context) / divisor;
            }
        }

        /// <summary>
        /// Exact FixedPoint equality with no tolerance; the 1 or 0 result can feed And, Or, Not or
        /// arithmetic nodes.
        /// </summary>
        protected class BinaryEqual : BinaryOp
        {
            public BinaryEqual(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return (Left.Evaluate(context) == Right.Evaluate(context)) ? (FixedPoint)1 : (FixedPoint)0;
            }
        }

        protected class BinaryNotEqual : BinaryOp
        {
            public BinaryNotEqual(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return (Left.Evaluate(context) != Right.Evaluate(context)) ? (FixedPoint)1 : (FixedPoint)0;
            }
        }

        /// <summary>
        /// Like the other comparisons, this yields 1 or 0; a user stat of 30 against a constant of
        /// 50 gives 1.
        /// </summary>
        protected class BinaryLessThan : BinaryOp
        {
            public BinaryLessThan(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return (Left.Evaluate(context) < Right.Evaluate(context)) ? (FixedPoint)1 : (FixedPoint)0;
            }
        }

        protected class BinaryLessThanOrEqual : BinaryOp
        {
            public BinaryLessThanOrEqual(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return (Left.Evaluate(context) <= Right.Evaluate(context)) ? (FixedPoint)1 : (FixedPoint)0;
            }
        }

        protected class BinaryGreaterThan : BinaryOp
        {
            public BinaryGreaterThan(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return (Left.Evaluate(context) > Right.Evaluate(context)) ? (FixedPoint)1 : (FixedPoint)0;
            }
        }

        protected class BinaryGreaterThanOrEqual : BinaryOp
        {
            public BinaryGreaterThanOrEqual(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return (Left.Evaluate(context) >= Right.Evaluate(context)) ? (FixedPoint)1 : (FixedPoint)0;
            }
        }

        /// <summary>
        /// Uses the short-circuit &amp;&amp;, so a zero left child means the right child is not
        /// evaluated. Any nonzero value counts as true, so 0.5 And -2 gives 1.
        /// </summary>
        protected class BinaryAnd : BinaryOp
        {
            public BinaryAnd(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return (Left.Evaluate(context) != (FixedPoint)0 && Right.Evaluate(context) != (FixedPoint)0) ? 1 : 0;
            }
        }

        /// <summary>
        /// Short-circuits with ||: a nonzero left child gives 1 without evaluating the right child.
        /// </summary>
        protected class BinaryOr : BinaryOp
        {
            public BinaryOr(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                return (Left.Evaluate(context) != (FixedPoint)0 || Right.Evaluate(context) != (FixedPoint)0) ? 1 : 0;
            }
        }

        /// <summary>
        /// Remainder with a zero guard. The right side is evaluated first, and a zero divisor
        /// yields 0 without evaluating the left side. Otherwise the result follows the FixedPoint %
        /// operator.
        /// </summary>
        protected class BinaryModulo : BinaryOp
        {
            public BinaryModulo(ISkillExpression left, ISkillExpression right)
                : base(left, right)
            {
            }

            public override FixedPoint Evaluate(ISkillContext context)
            {
                var divisor = Right.Evaluate(context);

                if (divisor == 0)
                {
                    return 0;
                }

                return Left.Evaluate(context) % divisor;
            }
        }

        /// <summary>
        /// Kinds of operand a row can name; LoadField truncates the stored target value to int
        /// before matching, so 2.0 selects User.
        /// </summary>
        protected enum OpTarget
        {
            /// <summary>
            /// Form is &lt;constant&gt;
            /// </summary>
            Constant = 0,

            /// <summary>
            /// Form is &lt;value&gt;
            /// </summary>
            Expression = 1,

            /// <summary>
            /// Form is User.&lt;StatName&gt;.&lt;StatField&gt;
            /// </summary>
            User = 2,

            /// <summary>
            /// Form is Target.&lt;StatName&gt;.&lt;StatField&gt;
            /// </summary>
            Target = 3,
        }

        /// <summary>
        /// Operator codes read from a row's Op; None and any code outside this list both make Load
        /// return null.
        /// </summary>
        protected enum Operator
        {
            None = 0,

            Negate = 1,
            Not = 2,

            Add = 3,
            Subtract = 4,
            Multiply = 5,
            Divide = 6,

            Equal = 7,
            NotEqual = 8,
            LessThan = 9,
            LessThanOrEqual = 10,
            GreaterThan = 11,
            GreaterThanOrEqual = 12,

            And = 13,
            Or = 14,

            Modulo = 15,
        }

        public delegate ISkillExpression LoadFn(int id);

        /// <summary>
        /// Leaf that ignores the context and returns the value fixed at construction.
        /// </summary>
        protected class Constant : ISkillExpression
        {
            FixedPoint Value;

            public Constant(FixedPoint val)
            {
                Value = val;
            }

            public FixedPoint Evaluate(ISkillContext context)
            {
                return Value;
            }
        }

        /// <summary>
        /// Leaf that reads one field of one stat from the context's user.
        /// </summary>
        protected class UserField : ISkillExpression
        {
            private StatName Name;
            private StatField Field;

            public UserField(StatName name, StatField field)
            {
                this.Name = name;
                this.Field = field;
            }

            public FixedPoint Evaluate(ISkillContext context)
            {
                StatValue statValue = context.User[this.Name];
                // A stat the user lacks reads as 0 instead of throwing, so conditions on absent
                // stats compare against zero.
                return statValue != null ? statValue[this.Field] : (FixedPoint)0;
            }
        }

        /// <summary>
        /// Same lookup as UserField but on the context's target, so one tree can compare user and
        /// target stats.
        /// </summary>
        protected class TargetField : ISkillExpression
        {
            private StatName Name;
            private StatField Field;

            public TargetField(StatName name, StatField field)
            {
                this.Name = name;
                this.Field = field;
            }

            public FixedPoint Evaluate(ISkillContext context)
            {
                StatValue statValue = context.Target[this.Name];
                return statValue != null ? statValue[this.Field] : (FixedPoint)0;
            }
        }

        /// <summary>
        /// Base for one-operand nodes; the child is set once in the constructor and has no public
        /// way to be replaced.
        /// </summary>
        protected abstract class UnaryOp : ISkillExpression
        {
            public abstract FixedPoint Evaluate(ISkillContext context);

            protected UnaryOp(ISkillExpression right)
            {
                Right = right;
            }

            protected ISkillExpression Right { get; private set; }
        }

        /// <summary>
        /// Base for two-operand nodes; both children are fixed at construction, and subclasses only
        /// supply Evaluate.
        /// </summary>
        protected abstract class BinaryOp : ISkillExpression
        {
            public abstract FixedPoint Evaluate(ISkillContext context);

            protected BinaryOp(ISkillExpression left, ISkillExpression right)
            {
                Left = left;
                Right = right;
            }

            protected ISkillExpression Left { get; private set; }

            protected ISkillExpression Right { get; private set; }
        }

        /// <summary>
        /// Turns one operand triple into a node. For User and Target, opField picks the StatName
        /// and opValue picks the StatField. For Constant, opValue is the value itself, and for
        /// Expression, opValue is the id of another row. An unrecognised target code returns null.
        /// </summary>
        protected static ISkillExpression LoadField(SkillExpressionsList expressions, FixedPoint opTarget, FixedPoint opField, FixedPoint opValue)
        {
            switch ((OpTarget)(int)opTarget)
            {
                case OpTarget.Constant: 
                    return new Constant(opValue);

                case OpTarget.Expression:
                    // Each nested Load starts only after the outer row's Find has returned, so
                    // overwriting the shared search id here does not disturb the outer lookup.
                    return Load(expressions, (int)opValue);

                case OpTarget.User:
                    return new UserField((StatName)(int)opField, (StatField)(int)opValue);

                case OpTarget.Target:
                    return new TargetField((StatName)(int)opField, (StatField)(int)opValue);
            }

            return null;
        }

        /// <summary>
        /// Holds the id that _loadFindMatch compares against; Load must set it right before each
        /// Find.
        /// </summary>
        private static int _loadFindId = 0;

        private static bool _loadFindMatch(SkillExpressions e)
        {
            // Row ids are stored as strings and parsed on every comparison; a row id that
            // int.Parse cannot read throws during the search.
            return int.Parse(e.Id) == _loadFindId;
        }

        /// <summary>
        /// Resolves a row id into a tree. A missing row, Operator.None or an unknown operator gives
        /// null. For example, a row with Op 3, left triple (2, s, f) and right triple (0, 0, 10)
        /// becomes BinaryAdd(UserField(s, f), Constant(10)).
        /// </summary>
        public static ISkillExpression Load(SkillExpressionsList expressions, int id)
        {
            _loadFindId = id;
            var def = expressions.Find(_loadFindMatch);

            // An id with no row yields null, which EvaluateBoolean and EvaluateFixedPoint treat as
            // a request for their default value.
            if (def == null)
            {
                return null;
            }

            switch ((Operator)def.Op)
            {
                case Operator.None: return null;

                // Unary operators ignore the left triple; Negate and Not build their only child
                // from the right side.
                case Operator.Negate: return new UnaryNegate(LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
                case Operator.Not: return new UnaryNot(LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));

                // Arguments are evaluated left to right, so the left child, and any rows nested
                // under it, is loaded before the right child.
                case Operator.Add: return new BinaryAdd(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
                case Operator.Subtract: return new BinarySubtract(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
                case Operator.Multiply: return new BinaryMultiply(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
                case Operator.Divide: return new BinaryDivide(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));

                case Operator.Equal: return new BinaryEqual(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
                case Operator.NotEqual: return new BinaryNotEqual(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
                case Operator.LessThan: return new BinaryLessThan(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
                case Operator.LessThanOrEqual: return new BinaryLessThanOrEqual(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
                case Operator.GreaterThan: return new BinaryGreaterThan(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
                case Operator.GreaterThanOrEqual: return new BinaryGreaterThanOrEqual(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));

                case Operator.And: return new BinaryAnd(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
                case Operator.Or: return new BinaryOr(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));

                case Operator.Modulo: return new BinaryModulo(LoadField(expressions, def.LeftTarget, def.LeftField, def.LeftValue), LoadField(expressions, def.RightTarget, def.RightField, def.RightValue));
            }

            return null;
        }

        /// <summary>
        /// Runs a tree as a condition where nonzero means true. A null tree, or a context missing
        /// the user or the target, returns defaultValue without evaluating. SkillEffect.CanApply
        /// passes true, so an effect with no Condition passes.
        /// </summary>
        public static bool EvaluateBoolean(ISkillExpression e, bool defaultValue, ISkillContext context)
        {
            if (e == null)
            {
                return defaultValue;
            }

            // Both are checked up front because the stat leaves index context.User and
            // context.Target directly.
            if (context.User == null || context.Target == null)
            {
                return defaultValue;
            }

            return e.Evaluate(context) != (FixedPoint)0;
        }

        /// <summary>
        /// Same fallbacks as EvaluateBoolean but returns the raw value; a null tree with default 1
        /// returns 1.
        /// </summary>
        public static FixedPoint EvaluateFixedPoint(ISkillExpression e, FixedPoint defaultValue, ISkillContext context)
        {
            if (e == null)
            {
                return defaultValue;
            }

            if (context.User == null || context.Target == null)
            {
                return defaultValue;
            }

            return e.Evaluate(context);
        }

        /// <summary>
        /// Factories for building trees in code without a row list; CreateAdd(CreateConstant(2),
        /// CreateNegate(CreateConstant(5))) evaluates to -3.
        /// </summary>
        public static ISkillExpression CreateConstant(FixedPoint value)
        {
            return new Constant(value);
        }

        public static ISkillExpression CreateAdd(ISkillExpression left, ISkillExpression right)
        {
            return new BinaryAdd(left, right);
        }

        public static ISkillExpression CreateMultiply(ISkillExpression left, ISkillExpression right)
        {
            return new BinaryMultiply(left, right);
        }

        public static ISkillExpression CreateNegate(ISkillExpression right)
        {
            return new UnaryNegate(right);
        }
    }
}
