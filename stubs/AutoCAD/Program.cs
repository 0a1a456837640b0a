// Stands in for AutoCAD's command line: loads a plug-in by its path, runs its commands and lists the drawing after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Program
    {
        public static void Main(String[] args)
        {
            Dictionary<String, MethodInfo> Commands = new Dictionary<String, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (Type PlugInType in Assembly.LoadFrom(Path.GetFullPath(args[0])).GetTypes())
            {
                foreach (MethodInfo Method in PlugInType.GetMethods())
                {
                    CommandMethodAttribute Command = Method.GetCustomAttribute<CommandMethodAttribute>();
                    if (Command != null)
                    {
                        Commands[Command.GlobalName] = Method;
                    }
                }
            }
            // One instance of each class serves the whole run, as AutoCAD keeps one per document.
            Dictionary<Type, Object> Instances = new Dictionary<Type, Object>();
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            while (true)
            {
                PromptResult Name = ed.GetString(new PromptStringOptions("命令: "));
                // An empty line or the end of input ends the run here, whereas in AutoCAD Enter at
                // the command prompt repeats the last command.
                if (Name.Status != PromptStatus.OK || Name.StringResult == "")
                {
                    return;
                }
                if (!Commands.TryGetValue(Name.StringResult, out MethodInfo Method))
                {
                    ed.WriteMessage("未知命令“" + Name.StringResult + "”.\n");
                    continue;
                }
                if (!Method.IsStatic && !Instances.ContainsKey(Method.DeclaringType))
                {
                    Instances[Method.DeclaringType] = Activator.CreateInstance(Method.DeclaringType);
                }
                try
                {
                    Method.Invoke(Method.IsStatic ? null : Instances[Method.DeclaringType], null);
                }
                catch (TargetInvocationException err)
                {
                    ed.WriteMessage("命令“" + Name.StringResult + "”发生错误，信息：" + err.InnerException.Message + "\n");
                }
                // AutoCAD writes no such listing after a command; here every command, even a
                // failed one, is followed by the boxes and the view.
                ed.WriteMessage(ListDrawing());
            }
        }

        /// <summary>A line for each model-space entity with the corners of its box, then the view's direction and target.</summary>
        public static String ListDrawing()
        {
            StringBuilder List = new StringBuilder();
            foreach (Entity Item in HostApplicationServices.WorkingDatabase.ModelSpace)
            {
                Extents3d Box = Item.GeometricExtents;
                List.Append(Item.GetType().Name + " " + Format(Box.MinPoint - Point3d.Origin) + " - " + Format(Box.MaxPoint - Point3d.Origin) + "\n");
            }
            ViewTableRecord View = Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView();
            return List.Append("View " + Format(View.ViewDirection) + " " + Format(View.Target - Point3d.Origin) + "\n").ToString();
        }

        static String Format(Vector3d Value)
        {
            // Adding 0.0 turns a rounded -0 into 0.
            return String.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", Math.Round(Value.X, 4) + 0.0, Math.Round(Value.Y, 4) + 0.0, Math.Round(Value.Z, 4) + 0.0);
        }
    }
}
