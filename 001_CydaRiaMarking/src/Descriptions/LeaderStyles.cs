/*
 * Resolves a multileader style id by name. It looks in the drawing first, then copies the style
 * from a template DWG read into a side database, and otherwise falls back to the drawing's current
 * multileader style. Find does the dictionary lookup for both databases, and Ensure calls it again
 * after cloning to pick up the new id.
 */
using System;
using System.IO;
using ZwSoft.ZwCAD.DatabaseServices;

namespace CydaRia.Marking.Descriptions
{
    /// <summary>Styl odnośnika opisu kopiowany z pliku szablonu, gdy brak go w rysunku.</summary>
    public static class LeaderStyles
    {
        public static ObjectId Ensure(Database db, Transaction tr, string styleName, string templateFile)
        {
            ObjectId existing = Find(db, tr, styleName);
            if (!existing.IsNull)
            {
                return existing;
            }

            if (!string.IsNullOrEmpty(templateFile) && File.Exists(templateFile))
            {
                try
                {
                    // The template is read into a side database with no document attached, which
                    // is disposed after the clone; CloseInput finishes reading before any objects
                    // are used.
                    using (var template = new Database(false, true))
                    {
                        template.ReadDwgFile(templateFile, FileShare.Read, true, "");
                        template.CloseInput(true);

                        ObjectId source;
                        using (Transaction ttr = template.TransactionManager.StartTransaction())
                        {
                            source = Find(template, ttr, styleName);
                            ttr.Commit();
                        }

                        if (!source.IsNull)
                        {
                            var ids = new ObjectIdCollection(new[] { source });
                            var mapping = new IdMapping();
                            // Ignore keeps any same-named style already in the target; the clone
                            // goes into the target dictionary, so a fresh Find through tr returns
                            // its new id.
                            template.WblockCloneObjects(
                                ids, db.MLeaderStyleDictionaryId, mapping,
                                DuplicateRecordCloning.Ignore, false);
                            existing = Find(db, tr, styleName);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure during reading or cloning is swallowed and leads to the
                    // current-style fallback.
                    existing = ObjectId.Null;
                }
            }

            // This fallback is also reached for an empty name, a missing template, or a template
            // without the style.
            return existing.IsNull ? db.MLeaderstyle : existing;
        }

        public static ObjectId Find(Database db, Transaction tr, string styleName)
        {
            // An empty name never matches, which sends Ensure to the fallback.
            if (string.IsNullOrEmpty(styleName))
            {
                return ObjectId.Null;
            }
            var dictionary = (DBDictionary)tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead);
            return dictionary.Contains(styleName) ? dictionary.GetAt(styleName) : ObjectId.Null;
        }
    }
}
