using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Runtime;
using Core = ZwSoft.ZwCAD.ApplicationServices.Core;
using DatabaseServices = ZwSoft.ZwCAD.DatabaseServices;

namespace CydaRia.Marking.Signs
{
    /// <summary>
    /// An <see cref="DatabaseServices.ObjectOverrule"/> on Polyline (filtered to CYDARIA xdata) queues
    /// every write-close of a tagged polyline, and when the command ends the queued measure polylines
    /// are updated in one transaction under a document lock. Objects closed during undo/redo, new
    /// objects and polylines carrying the <see cref="CppReactorDxfName"/> persistent reactor are skipped;
    /// closes caused by the update itself are not queued.
    /// </summary>
    public class SignUpdateOverrule : DatabaseServices.ObjectOverrule
    {
        /// <summary>DXF name of the persistent reactor that keeps a measure polyline updated by itself.</summary>
        public const string CppReactorDxfName = "UPDATEREACTOR";

        /// <summary>
        /// Single instance, where non-null means the overrule is registered.
        /// </summary>
        private static SignUpdateOverrule _instance;
        /// <summary>The document-created handler, kept so Unregister can remove it.</summary>
        private static DocumentCollectionEventHandler _documentCreated;

        /// <summary>
        /// A set, so repeated closes of one polyline within a command queue it only once.
        /// </summary>
        private readonly HashSet<DatabaseServices.ObjectId> _queue = new HashSet<DatabaseServices.ObjectId>();
        /// <summary>
        /// True while Process runs, so closes caused by the update itself are not queued and
        /// re-entrant command events are ignored.
        /// </summary>
        private bool _processing;

        /// <summary>The group/binding strategy used for updates.</summary>
        public static ISignBinder Binder { get; set; } = new GroupSignBinder();

        /// <summary>Idempotent: attaches the overrule and hooks every open/created document.</summary>
        public static void Register()
        {
            if (_instance != null)
            {
                return;
            }
            _instance = new SignUpdateOverrule();
            // Only polylines carrying CYDARIA xdata reach Close.
            _instance.SetXDataFilter("CYDARIA");
            Overrule.AddOverrule(RXObject.GetClass(typeof(DatabaseServices.Polyline)), _instance, false);
            Overrule.Overruling = true;

            foreach (Document doc in Core.Application.DocumentManager)
            {
                _instance.Attach(doc);
            }
            // Documents opened later are hooked as they are created.
            _documentCreated = (s, e) => _instance.Attach(e.Document);
            Core.Application.DocumentManager.DocumentCreated += _documentCreated;
        }

        public static void Unregister()
        {
            if (_instance == null)
            {
                return;
            }
            Overrule.RemoveOverrule(RXObject.GetClass(typeof(DatabaseServices.Polyline)), _instance);
            Core.Application.DocumentManager.DocumentCreated -= _documentCreated;
            foreach (Document doc in Core.Application.DocumentManager)
            {
                doc.CommandEnded -= _instance.OnCommandFinished;
                doc.CommandCancelled -= _instance.OnCommandFinished;
            }
            _instance = null;
        }

        private void Attach(Document doc)
        {
            if (doc == null)
            {
                return;
            }
            doc.CommandEnded += OnCommandFinished;
            // Cancelled commands are handled as well, so edits made before cancelling still get
            // their measures refreshed.
            doc.CommandCancelled += OnCommandFinished;
        }

        public override void Close(DatabaseServices.DBObject dbObject)
        {
            try
            {
                // Only write-closes of existing, live objects are queued, and undo closes and
                // newly created objects are skipped.
                if (!_processing && dbObject.IsWriteEnabled && !dbObject.IsErased
                    && !dbObject.IsUndoing && !dbObject.IsNewObject
                    && dbObject.ObjectId.IsValid)
                {
                    lock (_queue)
                    {
                        _queue.Add(dbObject.ObjectId);
                    }
                }
            }
            catch (System.Exception)
            {
                // Close must never propagate into the host — worst case is a missed sync.
            }
            // The base close always runs, even when queueing threw.
            base.Close(dbObject);
        }

        private void OnCommandFinished(object sender, CommandEventArgs e)
        {
            if (_processing)
            {
                return;
            }
            List<DatabaseServices.ObjectId> ids;
            lock (_queue)
            {
                if (_queue.Count == 0)
                {
                    return;
                }
                // The queue is copied and cleared under the lock, so Close can keep adding while
                // the batch is processed.
                ids = _queue.ToList();
                _queue.Clear();
            }

            // undo/redo commands never trigger an update
            string name = e.GlobalCommandName ?? string.Empty;
            // The queue is already cleared at this point, so changes from undo or redo are dropped
            // rather than carried into the next command.
            if (name.IndexOf("UNDO", StringComparison.OrdinalIgnoreCase) >= 0
                || name.Equals("U", StringComparison.OrdinalIgnoreCase)
                || name.Equals("REDO", StringComparison.OrdinalIgnoreCase)
                || name.Equals("MREDO", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (!(sender is Document doc))
            {
                return;
            }
            Process(doc, ids);
        }

        private void Process(Document doc, IEnumerable<DatabaseServices.ObjectId> ids)
        {
            _processing = true;
            try
            {
                DatabaseServices.Database db = doc.Database;
                // Command events are handled after the command ends, so the document is locked
                // here before writing.
                using (doc.LockDocument())
                using (DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Settings.MarkingSettings settings = Settings.MarkingSettings.Load(db, tr);
                    HashSet<DatabaseServices.ObjectId> done = new HashSet<DatabaseServices.ObjectId>();
                    foreach (DatabaseServices.ObjectId id in ids)
                    {
                        // Ids from another drawing, erased objects and ids already handled as
                        // group members are skipped.
                        if (id.Database != db || id.IsErased || done.Contains(id))
                        {
                            continue;
                        }
                        if (!(tr.GetObject(id, DatabaseServices.OpenMode.ForRead) is DatabaseServices.Polyline pl))
                        {
                            continue;
                        }
                        if (!SignXData.IsHorizontal(pl))
                        {
                            continue;
                        }
                        // polylines with their own update reactor are left to it
                        if (HasCppReactor(tr, pl))
                        {
                            continue;
                        }
                        // Every member of the group is marked done, so a group edited in several
                        // places is updated once.
                        foreach (DatabaseServices.ObjectId member in Binder.Members(tr, id))
                        {
                            done.Add(member);
                        }
                        SignMeasures.Update(tr, id, Binder, settings);
                    }
                    tr.Commit();
                }
            }
            catch (System.Exception)
            {
                // a failed background sync must not bubble into the host command
            }
            finally
            {
                _processing = false;
            }
        }

        public static bool HasCppReactor(DatabaseServices.Transaction tr, DatabaseServices.DBObject obj)
        {
            // A null reactor list counts as having no reactors.
            DatabaseServices.ObjectIdCollection reactors = obj.GetPersistentReactorIds();
            if (reactors == null)
            {
                return false;
            }
            foreach (DatabaseServices.ObjectId rx in reactors)
            {
                if (rx.IsNull || rx.IsErased)
                {
                    continue;
                }
                // Matched by the reactor object's DXF class name, ignoring case.
                if (string.Equals(rx.ObjectClass?.DxfName, CppReactorDxfName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
