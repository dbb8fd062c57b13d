// A plain stand-in for the ZwCAD .NET API, not the CAD program's code: the application, its
// documents and their command events.
using System;
using System.Collections;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;

namespace ZwSoft.ZwCAD.ApplicationServices.Core
{
    public static class Application
    {
        /// <summary>
        /// Only VIEWSIZE is known here, fixed at 10.0, and any other name throws InvalidInput;
        /// ZwCAD instead answers its full set of system variables.
        /// </summary>
        private static readonly Dictionary<string, object> _variables =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "VIEWSIZE", 10.0 } };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static event EventHandler Idle;
        // Raised by the CAD program as it quits, which the host does not rebuild.
#pragma warning disable CS0067
        public static event EventHandler QuitWillStart;
        public static event EventHandler BeginQuit;
        public static event EventHandler QuitAborted;
#pragma warning restore CS0067

        public static object GetSystemVariable(string name)
        {
            if (_variables.TryGetValue(name, out object value)) return value;
            throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
        }

        /// <summary>Raised by the host when it waits for input.</summary>
        public static void OnIdle()
        {
            Idle?.Invoke(null, EventArgs.Empty);
        }
    }
}

namespace ZwSoft.ZwCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get { return Core.Application.DocumentManager; } }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _documents = new List<Document>();

        public Document MdiActiveDocument { get; set; }
        public int Count { get { return _documents.Count; } }

        public event DocumentCollectionEventHandler DocumentCreated;

        /// <summary>A new drawing; the template is not read.</summary>
        public Document Add(string templateFileName)
        {
            return Created(new Document(new Database(true, false), "Drawing" + (_documents.Count + 1)));
        }

        /// <summary>A drawing the stand-in saved.</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            var db = new Database(false, false);
            db.ReadDwgFile(fileName, System.IO.FileShare.Read, true, "");
            return Created(new Document(db, fileName));
        }

        private Document Created(Document document)
        {
            _documents.Add(document);
            MdiActiveDocument = document;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(document));
            return document;
        }

        public IEnumerator GetEnumerator() { return _documents.GetEnumerator(); }
    }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
        public string GlobalCommandName { get; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }

    public class Document
    {
        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public string Name { get; }
        public Editor Editor { get; }
        public TransactionManager TransactionManager { get { return Database.TransactionManager; } }

        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;

        /// <summary>
        /// The lock returned here holds nothing, and disposing it releases nothing, unlike ZwCAD,
        /// which locks the document until the lock is disposed.
        /// </summary>
        public DocumentLock LockDocument() { return new DocumentLock(); }

        /// <summary>Raised by the host after a command ends.</summary>
        public void OnCommandEnded(string globalCommandName)
        {
            CommandEnded?.Invoke(this, new CommandEventArgs(globalCommandName));
        }

        /// <summary>Raised by the host after a command was cancelled or failed.</summary>
        public void OnCommandCancelled(string globalCommandName)
        {
            CommandCancelled?.Invoke(this, new CommandEventArgs(globalCommandName));
        }
    }
}
