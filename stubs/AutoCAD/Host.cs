// Stands in for AutoCAD's host (Runtime, ApplicationServices, EditorInput): one open document, with the console as its command line.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(String globalName)
        {
            GlobalName = globalName;
        }

        public String GlobalName { get; }
    }

    public class Exception : System.Exception
    {
        public Exception(String message) : base(message)
        {
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        public Database Database { get; } = new Database();
        public Editor Editor { get; } = new Editor();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; } = new Document();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Cancel
    }

    public class PromptStringOptions
    {
        public PromptStringOptions(String message)
        {
            Message = message;
        }

        public String Message { get; }
        public Boolean AllowSpaces { get; set; }
    }

    public class PromptResult
    {
        public PromptStatus Status { get; internal set; }
        public String StringResult { get; internal set; }
    }

    public class Editor
    {
        ViewTableRecord View = new ViewTableRecord();

        /// <summary>Writes the prompt and reads a line of standard input; its end cancels.</summary>
        public PromptResult GetString(PromptStringOptions options)
        {
            Console.Write(options.Message);
            String Line = Console.ReadLine();
            if (Line == null)
            {
                return new PromptResult { Status = PromptStatus.Cancel, StringResult = "" };
            }
            if (Console.IsInputRedirected)
            {
                // Input that is not typed is shown, as the command line shows what is typed.
                Console.WriteLine(Line);
            }
            // Without AllowSpaces a space ends the input, as Enter does.
            return new PromptResult { Status = PromptStatus.OK, StringResult = options.AllowSpaces ? Line : Line.Split(' ')[0] };
        }

        public void WriteMessage(String message)
        {
            Console.Write(message);
        }

        public void UpdateScreen()
        {
        }

        public ViewTableRecord GetCurrentView()
        {
            return View.Copy();
        }

        public void SetCurrentView(ViewTableRecord value)
        {
            View = value.Copy();
        }
    }
}
