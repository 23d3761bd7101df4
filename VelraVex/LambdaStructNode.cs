/*
 * Represents a lambda in the structure tree. Its parameters serve as the lambda's variables and
 * target-name lookups. An optional statement body can be rebuilt from unparsed data when cloning.
 */
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    public class LambdaStructNode : StructNode, ICanHasVariables, ICanHasNameables
    {
        public ExpressionLambda Src;
        private Block m_Body;


        public List<OperatorVar> Params = new List<OperatorVar>();
        public LambdaStructNode(StructNode own, ExpressionLambda src)
            : base(own)
        {
            Src = src;
        }

        public override string ToString()
        {
            var res = new StringBuilder();
            res.Append("REAL LAMBDA (");
            foreach (var v in Params)
            {
                // The reference comparison with the first parameter puts a separator before each
                // later one; an empty list yields "REAL LAMBDA ()".
                if (v != Params[0])
                    res.Append(", ");
                res.Append(v);
            }
            res.Append(")");
            return res.ToString();
        }

        /// <summary>
        /// Specified in case of statement lambda, null for just expression lambda
        /// </summary>
        public Block Body 
        { 
            get 
            {
              return  m_Body;
            }
            set
            {
                // A non-null body is re-parented to this lambda so lookups from inside it reach
                // the parameters; null just clears the body.
                m_Body = value;
                if (m_Body != null)
                    m_Body.Parent = this;
            }
        }
        

        public IUnparsedData BodyData;
        /// <summary>
        /// Parameters are copied as new OperatorVar objects owned by this lambda, sharing only
        /// name, type and target name. The body is not copied: a new Block is built from the shared
        /// unparsed data, then run through DoSecondStep and SetTargetNames.
        /// </summary>
        public void CloneFrom(LambdaStructNode src)
        {
            foreach (var v in src.Params)
                Params.Add(new OperatorVar(this) { Name = v.Name, ValTyp = v.ValTyp, TargetName = v.TargetName });
            BodyData = src.BodyData;
            if (BodyData != null)
            {
                Body = new Block(this, "lambda");
                Body.UnparsedData = BodyData;
                Body.DoSecondStep();
                Body.SetTargetNames();
            }
        }
        #region ICanHasVariables Members
        /// <summary>
        /// Only parameters are searched; the first one whose name matches wins, otherwise null.
        /// </summary>
        public IVariable FindVar(string name)
        {
            foreach (var v in Params)
                if (v.Name == name)
                    return v;
            return null;
        }
        #endregion
        #region ICanHasNameables Members
        public ITargetNameable FindByTargetName(string javaName)
        {
            foreach (var v in Params)
                if (v.TargetName == javaName)
                    return v;
            return null;
        }

        public void SetTargetNames()
        {
            // NOT NECESSARY
        }

        #endregion
    }
}
