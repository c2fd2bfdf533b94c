// Stand-in for AutoCAD's .NET API (not served here): the application, its one document and drag and drop.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        internal readonly Queue<string> Queued = new Queue<string>();

        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(database);
            TransactionManager = new TransactionManager();
            Window = new Autodesk.AutoCAD.Windows.Window();
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public TransactionManager TransactionManager { get; }
        public Autodesk.AutoCAD.Windows.Window Window { get; }

        /// <summary>Queues the command; the host runs it after the current one.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // This stub only adds the command to Queued and never runs it, whereas AutoCAD
            // executes the string at its command line once the document is idle.
            Queued.Enqueue(command);
        }
    }

    public class DocumentCollection
    {
        internal DocumentCollection() { MdiActiveDocument = new Document(new Database(true, false) { Filename = "Drawing1.dwg" }); }
        public Document MdiActiveDocument { get; }
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager { get { return Core.Application.DocumentManager; } }

        /// <summary>Drops at once on the target.</summary>
        public static DragDropEffects DoDragDrop(Control dragSource, object data, DragDropEffects allowedEffects, DropTarget target)
        {
            target.OnDrop(new DragEventArgs(new DataObject(data), 0, 0, 0, allowedEffects, allowedEffects));
            return allowedEffects;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        /// <summary>
        /// This version is fixed here; AutoCAD reports the release that is running.
        /// </summary>
        public static Version Version { get; } = new Version(20, 1);
    }
}

// ZendeNia names these namespaces in usings only.
namespace Autodesk.AutoCAD.Internal { class Placeholder { } }
namespace Autodesk.AutoCAD.GraphicsInterface { class Placeholder { } }
namespace Autodesk.AutoCAD.GraphicsSystem { class Placeholder { } }
