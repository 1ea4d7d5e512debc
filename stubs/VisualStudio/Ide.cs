// STAND-IN: Visual Studio's IDE objects, which can't run here: DTE2, AddIn, Commands, Command,
// CommandBars, CommandBar, CommandBarControls and CommandBarControl/Popup/Button, as far as an
// add-in uses them. One RealProxy answers every interop interface by member name. It starts with
// what Visual Studio has (the bar MenuBar with its Tools popup, whose command bar is "Tools"),
// keeps what the add-in adds, and throws ArgumentException for a name it doesn't hold.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudio.StandIn
{
    public class Ide : RealProxy, IRemotingTypeInfo
    {
        // Property values by name, as the add-in sets and reads them
        public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
        // The members of a collection (CommandBars, CommandBarControls, Commands)
        public readonly List<Ide> Items = new List<Ide>();
        private readonly string kind;
        // The CommandBars collection that a bar's popups add their command bars to
        private Ide bars;

        private Ide(string kind) : base(typeof(MarshalByRefObject))
        {
            this.kind = kind;
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            // Every cast succeeds, so the proxy passes as any interface. Visual Studio's objects
            // implement only their own interfaces; here, a member this class does not handle fails
            // only when called, with NotSupportedException.
            return true;
        }

        public object Proxy
        {
            get { return this.GetTransparentProxy(); }
        }

        public static Ide Of(object proxy)
        {
            return (Ide)RemotingServices.GetRealProxy(proxy);
        }

        public object this[string property]
        {
            get
            {
                object value;
                this.Properties.TryGetValue(property, out value);
                return value;
            }
        }

        public Ide Controls
        {
            get { return Of(this["Controls"]); }
        }

        // A Visual Studio with its menu bar and Tools menu, and an add-in of that ProgID
        public static DTE2 CreateDTE(string progID, out object addIn)
        {
            Ide dte = new Ide("DTE");
            Ide bars = new Ide("CommandBars");
            dte.Properties["CommandBars"] = bars.Proxy;
            dte.Properties["Commands"] = new Ide("Commands").Proxy;
            // LocaleID is fixed at 1033 here, while Visual Studio reports the locale of its own
            // user interface.
            dte.Properties["LocaleID"] = 1033;
            Ide menuBar = bars.AddBar("MenuBar", null);
            // The menu bar holds only File and Tools, unlike Visual Studio's, which has more
            // popups such as Edit and View. A lookup by those captions finds nothing here.
            menuBar.Controls.AddControl(MsoControlType.msoControlPopup, null).Properties["Caption"] = "File";
            Ide tools = menuBar.Controls.AddControl(MsoControlType.msoControlPopup, null);
            tools.Properties["Caption"] = "Tools";
            Of(tools["CommandBar"]).Properties["Name"] = "Tools";
            Ide addInObject = new Ide("AddIn");
            addInObject.Properties["ProgID"] = progID;
            addIn = addInObject.Proxy;
            return (DTE2)dte.Proxy;
        }

        private Ide AddBar(string name, object parent)
        {
            Ide bar = new Ide("CommandBar");
            bar.Properties["Name"] = name;
            bar.Properties["Visible"] = false;
            bar.Properties["Parent"] = parent;
            Ide controls = new Ide("CommandBarControls");
            controls.Properties["Parent"] = bar.Proxy;
            controls.bars = this;
            bar.Properties["Controls"] = controls.Proxy;
            this.Items.Add(bar);
            return bar;
        }

        // Adds a control at a 1-based position (the end when none); a popup gets a command bar of its own
        private Ide AddControl(MsoControlType type, object before)
        {
            Ide control = new Ide("CommandBarControl");
            control.Properties["Type"] = type;
            control.Properties["Visible"] = true;
            control.Properties["Parent"] = this["Parent"];
            control.Properties["Collection"] = this;
            if (type == MsoControlType.msoControlPopup)
            {
                Ide bar = this.bars.AddBar("", control.Proxy);
                control.Properties["CommandBar"] = bar.Proxy;
                control.Properties["Controls"] = bar["Controls"];
            }
            int position = (before is int) ? Math.Min((int)before - 1, this.Items.Count) : this.Items.Count;
            this.Items.Insert(position, control);
            return control;
        }

        // By name (caption for controls) or 1-based index
        private Ide Find(object index)
        {
            string key = (this.kind == "CommandBarControls") ? "Caption" : "Name";
            foreach (Ide item in this.Items)
            {
                if ((index is int && this.Items.IndexOf(item) == (int)index - 1) || Equals(item[key], index))
                {
                    return item;
                }
            }
            throw new ArgumentException("Value does not fall within the expected range.");
        }

        private object Call(string name, object[] args)
        {
            switch (this.kind + "." + name)
            {
                case "CommandBars.get_Item":
                case "CommandBarControls.get_Item":
                case "Commands.Item":
                    return this.Find(args[0]).Proxy;
                case "CommandBars.get_Count":
                case "CommandBarControls.get_Count":
                case "Commands.get_Count":
                    return this.Items.Count;
                case "CommandBars.Add":
                    return this.AddBar((string)args[0], null).Proxy;
                case "CommandBarControls.Add":
                    return this.AddControl((MsoControlType)args[0], args[3]).Proxy;
                case "CommandBarControl.get_Index":
                    return ((Ide)this["Collection"]).Items.IndexOf(this) + 1;
                case "CommandBarControl.Delete":
                case "Command.Delete":
                    ((Ide)this["Collection"]).Items.Remove(this);
                    return null;
                case "Commands.AddNamedCommand":
                    string commandName = Of(args[0])["ProgID"] + "." + args[1];
                    if (this.Items.Exists(c => Equals(c["Name"], commandName)))
                    {
                        throw new ArgumentException("A command with that name already exists.");
                    }
                    Ide command = new Ide("Command");
                    command.Properties["Name"] = commandName;
                    command.Properties["Caption"] = args[2];
                    command.Properties["Collection"] = this;
                    this.Items.Add(command);
                    return command.Proxy;
                case "Command.AddControl":
                    Ide control = Of(Of(args[0])["Controls"]).AddControl(MsoControlType.msoControlButton, args[1]);
                    control.Properties["Caption"] = this["Caption"];
                    control.Properties["Command"] = this["Name"];
                    return control.Proxy;
            }
            if (name.StartsWith("set_"))
            {
                this.Properties[name.Substring(4)] = args[args.Length - 1];
                return null;
            }
            if (name.StartsWith("get_") && this.Properties.ContainsKey(name.Substring(4)))
            {
                return this[name.Substring(4)];
            }
            throw new NotSupportedException("The Visual Studio stand-in has no " + this.kind + "." + name);
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            try
            {
                object result = this.Call(call.MethodName, call.Args);
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                if (result == null && type.IsValueType && type != typeof(void))
                {
                    result = Activator.CreateInstance(type);
                }
                return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }
    }
}
