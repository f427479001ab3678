/*
 * Holds one skill expression row: a left operand, an operation code and a right operand. Each
 * operand is given by a target code, a field code and a Single value. Such rows are collected in
 * SkillExpressionsList.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class SkillExpressions : IGedItem
    {
        public SkillExpressions()
        {
		
        }

        public Boolean Active
        {
            get;
            set;
        }

        public String Id
        {
            get;
            set;
        }

        public Int32 LeftTarget
        {
            get;
            set;
        }

        public Int32 LeftField
        {
            get;
            set;
        }

        /// <summary>
        /// LeftValue and RightValue are 0 when they are never set.
        /// </summary>
        public Single LeftValue
        {
            get;
            set;
        }

        /// <summary>
        /// Op is a raw Int32 code. No evaluation happens in this class, and any integer is
        /// accepted.
        /// </summary>
        public Int32 Op
        {
            get;
            set;
        }

        public Int32 RightTarget
        {
            get;
            set;
        }

        public Int32 RightField
        {
            get;
            set;
        }

        public Single RightValue
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for skill expression rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class SkillExpressionsList : List<SkillExpressions>, IBrivatecSerializable
    {
        public SkillExpressionsList()
        {
		
        }
	
        public SkillExpressionsList(List<SkillExpressions> subject) : base(subject)
        {
		
        }
    }
}
