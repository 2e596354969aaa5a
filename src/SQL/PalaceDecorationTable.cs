/*
 * Provides SQLite storage for palace decorations placed on grid cells. ITable is the marker base
 * that DBManager discovers by reflection, calling each subclass's static Init at startup and
 * static Drop on reset. PalaceDecorEntity is one row, keyed by an id built from its cell
 * coordinates, with the offset kept as JSON text. PalaceDecorationTable keeps one static
 * connection, which Init sets, so its other methods need Init to have run first. Saving uses
 * InsertOrReplace, so writing to an occupied cell replaces that cell's row.
 */
using Newtonsoft.Json;
using SQLite4Unity3d;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SQL {

    /// <summary>
    /// Static methods cannot be overridden, so subclasses hide Init and Drop with new static
    /// versions; these base versions only log an error.
    /// </summary>
    public class ITable {

        public static void Init() {
            Debug.LogError("Init() not redefined in derived class");
        }

        public static void Drop() {
            Debug.LogError("Drop() not redefined in derived class");
        }
    }

    [Table("PalaceDecor")]
    public class PalaceDecorEntity {

        [PrimaryKey]
        public int Id { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public string ResourceId { get; set; }

        public string Offset { get; set; }

        public Vector3 GetOffset() {
            return JsonConvert.DeserializeObject<Vector3>(Offset);
        }

        public void SetOffset(Vector3 offset) {
            // Only x, y and z go into the anonymous object, so the stored text holds just the
            // three components, which GetOffset reads back into a Vector3.
            Offset = JsonConvert.SerializeObject(new { offset.x, offset.y, offset.z });
        }

        /// <summary>
        /// Packs the coordinates into one key, for example (3, 25) gives 3025; pairs get distinct
        /// ids while y stays within 0..999.
        /// </summary>
        public static int CreateId(int x, int y) {
            return x * 1000 + y;
        }

        public static int CreateId(IVector2 pos) {
            return CreateId(pos.x, pos.y);
        }
    }

    public class PalaceDecorationTable : ITable {
        /// <summary>
        /// Null until Init or Drop has run; every query below uses it.
        /// </summary>
        static SQLiteConnection conn;

        public static new void Init() {
            conn = DBManager.Instance.GetConnection("default");
            conn.CreateTable<PalaceDecorEntity>();
        }

        /// <summary>
        /// Drops the table, which deletes every stored decoration, then Init recreates it empty.
        /// </summary>
        public static new void Drop() {
            conn = DBManager.Instance.GetConnection("default");
            conn.DropTable<PalaceDecorEntity>();
            Init();
        }

        public static IEnumerable<PalaceDecorEntity> GetAll() {
            return conn.Table<PalaceDecorEntity>();
        }

        public static int Save(PalaceDecorEntity entity) {
            return conn.InsertOrReplace(entity);
        }

        /// <summary>
        /// Returns the sum of the per-row results from InsertOrReplace.
        /// </summary>
        public static int Save(PalaceDecorEntity[] entity) {
            int i = 0;
            foreach (var palaceDecor in entity) {
                i += conn.InsertOrReplace(palaceDecor);
            }

            return i;
        }

        public static PalaceDecorEntity Get(int x, int y) {
            var id = PalaceDecorEntity.CreateId(x, y);
            // Returns null when the cell has no stored decoration.
            return conn.Table<PalaceDecorEntity>().Where(e => e.Id == id).FirstOrDefault();
        }

        public static int Delete(int id) {
            return conn.Delete<PalaceDecorEntity>(id);
        }

        public static PalaceDecorEntity CreateAndSave(string resourceId, int x, int y) {
            return CreateAndSave(resourceId, x, y, Vector3.zero);
        }

        public static PalaceDecorEntity CreateAndSave(string resourceId, int x, int y, Vector3 offset) {
            // The Id comes from the coordinates, so a second decoration at the same cell replaces
            // the first.
            var entry = new PalaceDecorEntity { ResourceId = resourceId, X = x, Y = y, Id = PalaceDecorEntity.CreateId(x,y) };
            entry.SetOffset(offset);
            conn.InsertOrReplace(entry);
            return entry;
        }
    }
}
