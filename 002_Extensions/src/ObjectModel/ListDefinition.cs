/*
 * Runtime definitions for List<T> and int, plus OperatorTemplate, which builds operator methods
 * from delegates. ListDefinition registers only a parameterless constructor that returns the
 * object it was called on. OperatorTemplate derives <, >, <=, >= and Equals from a single
 * less-than relation, and turns arithmetic or boolean delegates into binary and unary operator
 * methods. Each of these is wrapped as native instructions that read the Value of the receiver and
 * of the first argument, then wrap the result in a new instance. IntDefinition supplies int
 * comparison and arithmetic to the template, adds ToString, and stores loaded ints directly as
 * instance data.
 */
using MEFEditor.ExtensionPoints;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;


namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    class ListDefinition: RuntimeTypeDefinition
    {
        public ListDefinition() 
        {
            _rawName = "System.Collections.Generic.List<T>";
            _baseType = "System.Collections.Generic.ICollection<T>";

            // The constructor's return type is the list type itself, and it takes no parameters.
            var ctor = base.Create(new NativeInstructions(_ctor), _rawName, new string[0]);
            ctor.IsConstructor = true;
            AddMethod("List", ctor);
        }

        internal IInstance _ctor(IExecInfo info)
        {

            // The receiver is already the constructed list, so it is returned unchanged with no
            // stored state.
            return info.This;
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            // Returns true without using the connector or the runtime assembly.
            return true;
        }
    }


    abstract class OperatorTemplate : RuntimeTypeDefinition
    {
        static readonly string boolType = typeof(bool).FullName;

        /// <summary>
        /// Every comparison is derived from isLesser. For (3,5): &lt; is true, &gt;= is false, &gt;
        /// is false and &lt;= is true. For (5,5): &lt; is false, &gt;= is true, equality makes &gt;
        /// false, and &lt;= is true.
        /// </summary>
        protected void SetCompare(Relation isLesser)
        {
            Relation isLE = isLesser;
            Relation isGEQ = (o1, o2) => !isLesser(o1, o2);
            // Object.Equals on boxed ints compares their values, not their references.
            Relation isEQ = (o1, o2) => o1.Equals(o2);
            Relation isGE = (o1, o2) => !isEQ(o1, o2) && isGEQ(o1, o2);
            Relation isLEQ = (o1, o2) => isEQ(o1, o2) || isLE(o1, o2);

            var relations = new Dictionary<string, Relation>() 
            { 
                { "<", isLE }, 
                { ">" , isGE },
                { "<=" , isLEQ },
                { ">=" , isGEQ }
            };

           
            foreach (var r in relations)
            {
                var instr = new NativeInstructions(i => this._relationInstr(i, r.Value));
                var info = base.Create(instr, boolType, _rawName);


                AddMethod(OperatorTools.GetBinaryOperatorMethod(r.Key), info, true);
            }

            // Equals is registered like the operators, with a bool result and one operand of this
            // type.
            var eqInstr = new NativeInstructions(i => this._relationInstr(i, isEQ));
            var eqInfo = base.Create(eqInstr, boolType, _rawName);

            AddMethod("Equals", eqInfo, true);
        }

        protected void SetBool(MathBinaryOp and, MathBinaryOp or, MathUnaryOp neg)
        {
            // & and && share one delegate, as do | and ||, so both forms compute the same result
            // from the two operand values.
            var binopers = new Dictionary<string, MathBinaryOp>()
            {
                { "&", and },
                { "|", or },
                { "&&", and },
                { "||",or }
            };

            var unopers = new Dictionary<string, MathUnaryOp>() 
            { 
                { "-", neg }
            };

            setOperators(binopers, unopers);
        }

        protected void SetMath(MathBinaryOp add, MathBinaryOp sub, MathBinaryOp mul, MathBinaryOp div)
        {
            var binopers = new Dictionary<string, MathBinaryOp>()
            { 
                { "+", add }, 
                { "-", sub }, 
                { "/", div }, 
                { "*", mul } 
            };

            // # increment + oper = increment and unary add
            MathUnaryOp increment = (a) => add(a, 1);
            MathUnaryOp decrement = (a) => sub(a, 1);
            // For int, negation is multiplication by -1, and ++ and -- add or subtract 1 through
            // the supplied delegates, so 7 becomes -7, 8 and 6.
            MathUnaryOp neg = (a) => mul(a, -1);
            MathUnaryOp pos = a => a;

            var unopers = new Dictionary<string, MathUnaryOp>()
            {
                { "++",  increment },
                { "--", decrement },
                { "-", neg },
                { "+", pos }
            };

            setOperators(binopers, unopers);
        }

        /// <summary>
        /// Binary operators take one parameter of this type and return this type, while unary
        /// operators take no parameter.
        /// </summary>
        private void setOperators(Dictionary<string, MathBinaryOp> binaryOps, Dictionary<string, MathUnaryOp> unaryOps)
        {
            foreach (var o in binaryOps)
            {
                var instr = new NativeInstructions(i => this._mathInstr(i, o.Value));
                var info = base.Create(instr, _rawName, _rawName);


                AddMethod(OperatorTools.GetBinaryOperatorMethod(o.Key), info, true);
            }

            foreach (var o in unaryOps)
            {
                // Because o.Value is a MathUnaryOp, this call binds to the unary _mathInstr
                // overload, which ignores arguments.
                var instr = new NativeInstructions(i => this._mathInstr(i, o.Value));
                var info = base.Create(instr, _rawName);


                AddMethod(OperatorTools.GetUnaryOperatorMethod(o.Key), info, true);
            }
        }

        /// <summary>
        /// info.This is the left operand and Arguments[0] the right. Both must carry a non-null
        /// Value, or interpreting stops with an InterpretingException.
        /// </summary>
        internal IInstance _relationInstr(IExecInfo info, Relation relation)
        {
            object orig = info.This.Value;
            object control = info.CallInfo.Arguments[0].Instance.Value;

            if (orig == null || control == null)
                throw new InterpretingException("Operator template has to be used with .Value able operands",null);

            bool id = relation(orig, control);

            return info.InstanceCreator.CreateInstance(boolType, id);
        }

        internal IInstance _mathInstr(IExecInfo info, MathBinaryOp operation)
        {
            object orig = info.This.Value;
            object control = info.CallInfo.Arguments[0].Instance.Value;

            if (orig == null || control == null)
                throw new InterpretingException("Operator template has to be used with .Value able operands",  null);


            // The result takes the receiver's type name, so int + int stays System.Int32.
            return info.InstanceCreator.CreateInstance(info.This.Type.FullName, operation(orig, control));
        }

        private IInstance _mathInstr(IExecInfo info, MathUnaryOp operation)
        {
            object orig = info.This.Value;
            if (orig == null)
                throw new InterpretingException("Operator template has to be used with .Value able operands",  null);

            return info.InstanceCreator.CreateInstance(info.This.Type.FullName, operation(orig));
        }
    }

    [Export(typeof(ITypeDefinition))]
    class IntDefinition : OperatorTemplate
    {
        public IntDefinition()
        {
            _rawName = typeof(int).FullName;
            _alias = "int";

            // Operands are unboxed with a cast, so a Value that is not a boxed int throws an
            // InvalidCastException.
            SetCompare((o1, o2) => (int)o1 < (int)o2);

            // Conv unboxes both sides before applying the int operation. For example, 7 / 2 yields
            // 3 through integer division, and dividing by 0 throws a DivideByZeroException.
            MathBinaryOp add = (a,b) => Conv(a, b, (c, d) => c + d);
            MathBinaryOp sub = (a, b) => Conv(a, b, (c, d) => c - d);
            MathBinaryOp mul = (a, b) => Conv(a, b, (c, d) => c * d);
            MathBinaryOp div = (a, b) => Conv(a, b, (c, d) => c / d);

            SetMath(add, sub, mul, div);



            var tsInstr = new NativeInstructions(_toString);
            var ts = base.Create(tsInstr, "System.String");
            AddMethod("ToString", ts, true);
        }


        internal IInstance _toString(IExecInfo info)
        {
            // The string is built from the receiver's stored Value, which ToString requires to be
            // non-null.
            return info.InstanceCreator.CreateInstance("System.String", info.This.Value.ToString());
        }

        private object Conv(object o1, object o2, IntOp op)
        {
            return op((int)o1, (int)o2);
        }
        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }

        public override bool CanLoadFrom(object data)
        {
            // Only boxed int values can be loaded directly.
            if (data is int)
                return true;

            return false;
        }

        public override void DirectLoad(IExecInfo info, object data)
        {
            // The raw value is stored as instance data under a fixed field key, without
            // conversion.
            info.SetData(".mefeditor.value-dataField", data);
        }
    }
}
