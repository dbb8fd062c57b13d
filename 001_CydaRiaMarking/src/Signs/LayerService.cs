using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using CydaRia.Base.Model;
using CydaRia.Marking.Settings;

namespace CydaRia.Marking.Signs
{
    /// <summary>Resolves the layer a sign component is drawn on: the state's own
    /// configured layer for the item, or "0" when the state does not override it.</summary>
    public class LayerService
    {
        /// <summary>The application name of the layer XData kept on the
        /// drawing's model-space record.</summary>
        public const string DrawingXDataApp = "CydaRia_layers";

        public LayerService(LayerStateMap map)
        {
            // A null map is refused here, so Map is never null afterwards.
            Map = map ?? throw new System.ArgumentNullException(nameof(map));
        }

        public LayerStateMap Map { get; }

        public static LayerService Load(Database db, Transaction tr, StatesCatalog states)
        {
            var xdata = ModelSpaceXData.Strings(db, tr, DrawingXDataApp).ToList();
            return new LayerService(LayerStateMap.Create(states, xdata));
        }

        /// <summary>The layer name for a state/item, "0" when unmapped.</summary>
        public string LayerName(string state, SignItem item, SignKind kind = SignKind.Type4)
        {
            string n = Map.Get(state, item, kind);
            // Null, empty or whitespace-only names fall back to layer "0", which every drawing
            // has.
            return string.IsNullOrWhiteSpace(n) ? "0" : n;
        }

        /// <summary>
        /// The layer name for a state/item, creating the layer if it does not
        /// exist yet.
        /// </summary>
        public string Ensure(Database db, Transaction tr, string state, SignItem item, SignKind kind = SignKind.Type4)
        {
            string name = LayerName(state, item, kind);
            EnsureLayer(db, tr, name);
            return name;
        }

        /// <summary>Create the layer if it does not exist yet; return its id.</summary>
        public static ObjectId EnsureLayer(Database db, Transaction tr, string name)
        {
            var table = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            // An existing layer is returned without opening the table for write.
            if (table.Has(name)) return table[name];
            table.UpgradeOpen();
            var layer = new LayerTableRecord { Name = name };
            ObjectId id = table.Add(layer);
            // The new record belongs to the transaction, so aborting it removes the layer again.
            tr.AddNewlyCreatedDBObject(layer, true);
            return id;
        }
    }
}
