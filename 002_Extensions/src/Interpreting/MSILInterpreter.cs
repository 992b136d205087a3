/*
 * MEF exports this interpreter for the "MSIL" language. InterpretMethod does no interpretation.
 * InterpretInline takes a Mono.Cecil CustomAttribute and builds a live instance from it. First an
 * instance of the attribute type is created. Each constructor argument is then turned into an
 * instance, the best-matching constructor is called, and finally each named property is set
 * through its "set_" method. A failure while creating the instance or handling constructor
 * arguments returns null. A failing property is only skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;
using Mono.Cecil;
using Extensions.Globals.Primitives;


namespace Extensions.Interpreting
{
    [Export( typeof (IInterpreter) )]
    class MSILInterpreter : IInterpreter
    {
        #region IInterpreter Members

        public IInstance InterpretMethod( IInvokeInfo invokeInfo, IExecInfo exeInfo )
        {
            // Every call yields the instance creator's Null instance, whatever the invoke info
            // holds.
            return exeInfo.InstanceCreator.Null;
        }

        public IInstance InterpretInline( IInvokeInfo invokeInfo, IExecInfo execInfo )
        {
            CustomAttribute attrib = invokeInfo.Instructions as CustomAttribute;
            // Only a CustomAttribute is accepted as instructions; anything else throws.
            if (attrib == null)
                throw new InterpretingException("Invalid instructions in MSILInterpreter.InterpretInline",null);
            return instanceFromAttrib( attrib, execInfo );
        }

        IInstance instanceFromAttrib( CustomAttribute attrib, IExecInfo execInfo )
        {
            //attribInst contains instance of type of this attributeType
            IInstance attribInst = execInfo.InstanceCreator.CreateInstance( attrib.AttributeType.FullName );
            // A plain null is returned here, not the creator's Null instance.
            if (attribInst == null) return null;
            //now gets attributes's constructors' arguments;
            var args = getAttribArgs( attrib, execInfo );
            // A single constructor argument that cannot be turned into an instance makes the whole
            // attribute null.
            if (args == null) return null;
            IMethodInfo attribCtor = getAttribCtor( attribInst, args );
            if (attribCtor == null) return null;

            attribInst.CallMethod( attribCtor, new CallInfo(execInfo.Context, args.ToArray()) );
            // Properties are applied after the constructor, so a value the constructor set can be
            // overwritten.
            if (attrib.HasProperties)
                setProperties( attrib, attribInst, execInfo );
            
            return attribInst;
        }

        void setProperties( CustomAttribute attrib, IInstance attribInst, IExecInfo info )
        {
            foreach (CustomAttributeNamedArgument namedArg in attrib.Properties)
            {
                //value of current namedArg;
                object value = namedArg.Argument.Value;
                //name of type of named arg
                string typeName = namedArg.Argument.Type.FullName;
                // Object-typed and System.Type values are read as constructor arguments are.
                if (value is CustomAttributeArgument)
                {
                    CustomAttributeArgument caa = (CustomAttributeArgument) value;
                    typeName = caa.Type.FullName;
                    value = caa.Value;
                }
                // A System.Type value is passed on as the referenced type's full name string.
                if (typeName == "System.Type")
                    value = ( value as MemberReference ).FullName;
                //create instance of type of named arg and sets its value
                IInstance inst = info.InstanceCreator.CreateInstance( typeName, value );
                
                // A property whose value cannot be instantiated is skipped and the loop goes on
                // with the next one.
                if (inst == null)
                    continue;

                // The setter is found by the name "set_" plus the property name, with one argument
                // of the created instance's type.
                var searchingPattern = new MethodSearchingPattern( "set_" + namedArg.Name );
                searchingPattern.AddArgument( inst.CreationType );
                IMethodInfo mi = MethodTools.GetOverloadMatch( attribInst.CreationType, searchingPattern );
                if (mi == null) continue;
                attribInst.CallMethod( mi ,new CallInfo(info.Context,new IInstance[]{inst} ));
            }
        }

        IMethodInfo getAttribCtor( IInstance attribInst, List<IInstance> args ) 
        {
            // The lowest match rating wins. Because the comparison is strict, ties keep the
            // earlier constructor; for example, ratings 3, 1, 1 pick the second. With no
            // constructors, null is returned.
            int min = int.MaxValue;
            IMethodInfo targetMethod = null;
            foreach (IMethodInfo methodInfo in attribInst.CreationType.Constructors)
            {
               // Entries not flagged as constructors are ignored.
               if (methodInfo.IsConstructor == false) continue;
                int matchRating = MethodTools.Match( methodInfo, args );
                if (matchRating < min)
                {
                    min = matchRating;
                    targetMethod = methodInfo;
                }
            }
            return targetMethod;
        }
        List<IInstance> getAttribArgs( CustomAttribute attrib, IExecInfo info )
        {
            var l = new List<IInstance>();
            // Arguments are collected in declaration order, matching the constructor's parameter
            // order.
            foreach (CustomAttributeArgument arg in attrib.ConstructorArguments)
            {
                //name of type of attribute argument
                string typeName = arg.Type.FullName;
                object attribValue = arg.Value;
                //if type name is CustomAttributeArgument, value should contain
                //value of attribute argument 
                if (attribValue is CustomAttributeArgument)
                {
                    CustomAttributeArgument caa = (CustomAttributeArgument) attribValue;
                    typeName = caa.Type.FullName;
                    attribValue = caa.Value;
                }
           
                //if typename is type, attrib's value points on 
                //specified type and so should be casted to MemberReference with typeinfo
                if (typeName == "System.Type")
                    attribValue = ( attribValue as MemberReference ).FullName;
                IInstance inst = info.InstanceCreator.CreateInstance( typeName, attribValue );
                
                if (inst == null) return null;
                l.Add( inst );
            }
            return l;
        }

        #endregion

        #region Implementation of IInterpreter

        public string[] Languages
        {
            // A new array is built on every read.
            get { return new[] {"MSIL"}; }
        }

        #endregion
    }
}
