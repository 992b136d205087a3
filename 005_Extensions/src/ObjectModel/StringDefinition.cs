using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using MEFEditor.ExtensionPoints;
using Extensions.Globals;
using Mono.Cecil;

namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    class StringDefinition : RuntimeTypeDefinition
    {
        public StringDefinition()
            : base()
        {
            _rawName = typeof(string).FullName;
            _alias = "string";
            _baseType = "System.Object";

            // ToString returns the instance itself, since a string already is its own text.
            var @create = base.Create(_toString, _rawName);
            // Concat is static and parametric: each object argument is turned into text with
            // Tools.GetToString, and no arguments give an empty string.
            var @concat = base.Create(_concat, _rawName, new string[] { "System.Object" });
            concat.IsStatic = true;
            concat.SetParametric();
            base.AddMethod("ToString", create, true);//virtual
            base.AddMethod("Concat", concat);//static
        }

        public override bool CanLoadFrom(object data)
        {
            return data is string;
        }

        public override void DirectLoad(IExecInfo info, object data)
        {
            loadFromString(info, data);
        }
        private void loadFromString(IExecInfo info, object data)
        {
            // The raw string is stored under the same value key that IEnumerableDefinition uses.
            info.SetData(".mefeditor.value-dataField", data);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector reporter, IAssembly runtime)
        {
            var overloads = reporter.LoadedType.GetOverloads("ToString");
            // Takes the first overload, which is the ToString added in the constructor.
            Tools.RegisterToString(overloads[0]);
            return true;
        }

        private IInstance _toString(IExecInfo info)
        {
            return info.This;
        }
        private IInstance _concat(IExecInfo info)
        {
            var objs = info.CallInfo.Arguments;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < objs.Length; i++)
            {
                builder.Append(Tools.GetToString(objs[i].Instance));
            }
            return createInstance<string>(info, builder.ToString());
        }
    }
}
