// Stand-in for Visual Studio's COM objects (EnvDTE, CommandBars, the editor interfaces):
// a transparent proxy stands behind any interface and routes each call by name to a small
// class that holds only the members the project calls. Anything else throws
// NotImplementedException, naming the interface member.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudioStandIn
{
    /// <summary>
    /// Base of every stand-in object: Com is what the project's code gets, typed as the
    /// interfaces given to the constructor.
    /// </summary>
    public abstract partial class StandInObject
    {
        private readonly Type[] mInterfaces;
        private object mCom;

        protected StandInObject(params Type[] interfaces)
        {
            mInterfaces = interfaces;
        }

        public object Com
        {
            get
            {
                if (mCom == null)
                    mCom = new ComStandIn(this, mInterfaces).GetTransparentProxy();
                return mCom;
            }
        }

        /// <summary>The stand-in object behind a proxy the project's code handed back.</summary>
        public static T From<T>(object com) where T : StandInObject
        {
            if (com is T)
                return (T)com;
            if (com != null && RemotingServices.IsTransparentProxy(com))
                return ((ComStandIn)RemotingServices.GetRealProxy(com)).Target as T;
            return null;
        }
    }

    internal class ComStandIn : RealProxy, IRemotingTypeInfo
    {
        public readonly StandInObject Target;
        private readonly Type[] mInterfaces;

        public ComStandIn(StandInObject target, Type[] interfaces) : base(interfaces[0])
        {
            Target = target;
            mInterfaces = interfaces;
        }

        public string TypeName
        {
            get { return mInterfaces[0].FullName; }
            set { }
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInstanceOfType(Target) || mInterfaces.Any(i => fromType.IsAssignableFrom(i));
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            try
            {
                object result = Dispatch(call, args);
                return new ReturnMessage(Wrap(result), args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }

        private object Dispatch(IMethodCallMessage call, object[] args)
        {
            string name = call.MethodName;
            Type type = Target.GetType();
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;

            if (call.MethodBase.DeclaringType == typeof(object))
            {
                switch (name)
                {
                    case "GetType": return mInterfaces[0];
                    case "Equals": return ReferenceEquals(Target, StandInObject.From<StandInObject>(args[0]));
                    case "GetHashCode": return Target.GetHashCode();
                    default: return Target.ToString();
                }
            }

            // an argument left out (Type.Missing) reaches the stand-in as null
            for (int i = 0; i < args.Length; i++)
                if (args[i] == Missing.Value)
                    args[i] = null;

            // A method is picked only by name and argument count, taking the first match, so
            // overloads that differ only in argument types cannot be told apart here, whereas COM
            // calls the exact member the interface declares.
            MethodInfo method = type.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method != null)
                return method.Invoke(Target, args);

            if (name.StartsWith("get_") || name.StartsWith("set_"))
            {
                bool getter = name.StartsWith("get_");
                int indexCount = getter ? args.Length : args.Length - 1;
                PropertyInfo property = type.GetProperties(flags).FirstOrDefault(p => p.Name == name.Substring(4) && p.GetIndexParameters().Length == indexCount);
                if (property != null)
                {
                    object[] index = args.Take(indexCount).ToArray();
                    if (getter)
                        return property.GetValue(Target, index);
                    property.SetValue(Target, args[args.Length - 1], index);
                    return null;
                }
            }
            throw new NotImplementedException(call.MethodBase.DeclaringType.Name + "." + name + " (stand-in)");
        }

        private static object Wrap(object result)
        {
            var standIn = result as StandInObject;
            return standIn != null ? standIn.Com : result;
        }
    }
}
