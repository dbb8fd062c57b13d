// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: commands, extension
// applications, runtime classes and overrules.
using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZwSoft.ZwCAD.Runtime
{
    public enum ErrorStatus
    {
        OK = 0,
        NullObjectId,
        WasErased,
        KeyNotFound,
        UnknownHandle,
        UndefinedLineType,
        FileNotFound,
        NoDocument,
        InvalidInput,
        AlreadyInDb,
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base(errorStatus.ToString())
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public class RXClass
    {
        internal RXClass(Type type, string dxfName)
        {
            Type = type;
            DxfName = dxfName;
        }

        internal Type Type { get; }
        public string DxfName { get; }
    }

    [Serializable]
    public class RXObject
    {
        private static readonly Dictionary<Type, string> _dxfNames = new Dictionary<Type, string>
        {
            { typeof(Polyline), "LWPOLYLINE" },
            { typeof(BlockReference), "INSERT" },
            { typeof(MLeader), "MULTILEADER" },
        };

        public static RXClass GetClass(Type type)
        {
            return new RXClass(type, _dxfNames.TryGetValue(type, out string name) ? name : type.Name.ToUpperInvariant());
        }
    }

    /// <summary>The registered overrules; a closing object passes through those that apply to it.</summary>
    public abstract class Overrule
    {
        private static readonly List<KeyValuePair<RXClass, Overrule>> _registered = new List<KeyValuePair<RXClass, Overrule>>();

        public static bool Overruling { get; set; }

        public static void AddOverrule(RXClass targetClass, Overrule overrule, bool addAtHead)
        {
            // addAtHead is ignored here: every overrule is appended, so it runs after those
            // already registered. The real API puts it first when addAtHead is true.
            _registered.Add(new KeyValuePair<RXClass, Overrule>(targetClass, overrule));
        }

        public static void RemoveOverrule(RXClass targetClass, Overrule overrule)
        {
            _registered.RemoveAll(e => e.Value == overrule && e.Key.Type == targetClass.Type);
        }

        private string _xdataApp;

        public void SetXDataFilter(string appName)
        {
            _xdataApp = appName;
        }

        internal bool IsApplicable(DBObject obj)
        {
            return _xdataApp == null || obj.GetXDataForApplication(_xdataApp) != null;
        }

        internal static void OnClose(DBObject obj)
        {
            if (!Overruling) return;
            foreach (var entry in _registered.ToList())
            {
                if (entry.Key.Type.IsInstanceOfType(obj) && entry.Value.IsApplicable(obj)
                    && entry.Value is ObjectOverrule objectOverrule)
                {
                    objectOverrule.Close(obj);
                }
            }
        }
    }
}

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public class ObjectOverrule : Runtime.Overrule
    {
        public virtual void Close(DBObject dbObject) { }
    }
}
