// Stand-in for AutoCAD's .NET API (not served here): an in-memory drawing database with block
// table, block references and attributes; ReadDwgFile reads a drawing as ASCII DXF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }
    public enum DxfCode { Operator = -4, Start = 0, BlockName = 2 }
    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2, TextAlign = 3, TextMid = 4, TextFit = 5 }

    public struct ObjectId
    {
        internal readonly DBObject Object;
        internal ObjectId(DBObject obj) { Object = obj; }
    }

    public struct TypedValue
    {
        internal readonly int TypeCode;
        internal readonly object Value;
        public TypedValue(int typeCode, object value) { TypeCode = typeCode; Value = value; }
    }

    public class DBObject : IDisposable
    {
        public ObjectId ObjectId { get { return new ObjectId(this); } }
        public Database Database { get; internal set; }
        internal bool IsErased;

        public void Erase() { IsErased = true; }
        /// <summary>
        /// UpgradeOpen does nothing in this stub; in AutoCAD it raises an object opened ForRead to
        /// write access.
        /// </summary>
        public void UpgradeOpen() { }
        public void Dispose() { }
        internal DBObject Clone() { return (DBObject)MemberwiseClone(); }
    }

    public class Entity : DBObject
    {
        internal readonly string DxfName;
        internal Entity(string dxfName) { DxfName = dxfName; }
    }

    public class Database : IDisposable
    {
        readonly BlockTable blockTable = new BlockTable();

        /// <summary>
        /// Both arguments are ignored here and only a model-space record is made, whereas AutoCAD,
        /// with buildDefaultDrawing true, also creates the default tables such as layer 0 and paper
        /// space.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            blockTable.Database = this;
            blockTable.Add(BlockTableRecord.ModelSpace);
        }

        public ObjectId BlockTableId { get { return blockTable.ObjectId; } }
        public string Filename { get; internal set; }
        internal BlockTableRecord ModelSpace { get { return blockTable.Records[BlockTableRecord.ModelSpace]; } }

        /// <summary>No DWG reader is at hand: the file is read as ASCII DXF (group code and value on
        /// alternate lines), and its ATTDEF entities go into model space; other entities are passed over.</summary>
        public void ReadDwgFile(string fileName, FileShare shareOption, bool allowCPConversion, string password)
        {
            Filename = fileName;
            string[] lines = File.ReadAllLines(fileName);
            Dictionary<string, string> attdef = null;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                string code = lines[i].Trim();
                if (code == "0")
                {
                    if (attdef != null)
                        ModelSpace.AppendEntity(AttDef(attdef));
                    attdef = lines[i + 1].Trim() == "ATTDEF" ? new Dictionary<string, string>() : null;
                }
                else if (attdef != null)
                    attdef[code] = lines[i + 1];
            }
        }

        static AttributeDefinition AttDef(Dictionary<string, string> groups)
        {
            Func<string, double> number = code => groups.ContainsKey(code) ? double.Parse(groups[code], CultureInfo.InvariantCulture) : 0.0;
            AttributeDefinition ad = new AttributeDefinition();
            ad.Tag = groups.ContainsKey("2") ? groups["2"].Trim() : "";
            ad.TextString = groups.ContainsKey("1") ? groups["1"] : "";
            ad.Position = new Point3d(number("10"), number("20"), number("30"));
            ad.AlignmentPoint = new Point3d(number("11"), number("21"), number("31"));
            ad.HorizontalMode = (TextHorizontalMode)(int)number("72");
            return ad;
        }

        /// <summary>Defines block blockName from a copy of the source's model space.</summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            BlockTableRecord block = blockTable.Add(blockName);
            foreach (ObjectId id in dataBase.ModelSpace)
                block.AppendEntity((Entity)id.Object.Clone());
            return block.ObjectId;
        }

        public void Dispose() { }
    }

    public class BlockTable : DBObject
    {
        internal readonly Dictionary<string, BlockTableRecord> Records = new Dictionary<string, BlockTableRecord>(StringComparer.OrdinalIgnoreCase);

        public ObjectId this[string key] { get { return Records[key].ObjectId; } }
        public bool Has(string key) { return Records.ContainsKey(key); }

        internal BlockTableRecord Add(string name)
        {
            BlockTableRecord record = new BlockTableRecord { Name = name, Database = Database };
            Records[name] = record;
            return record;
        }
    }

    public class BlockTableRecord : DBObject, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";
        internal string Name;
        readonly List<Entity> entities = new List<Entity>();

        public ObjectId AppendEntity(Entity entity)
        {
            entity.Database = Database;
            entities.Add(entity);
            return entity.ObjectId;
        }

        /// <summary>Erased entities are passed over.</summary>
        public IEnumerator GetEnumerator()
        {
            foreach (Entity entity in entities.ToArray())
                if (!entity.IsErased)
                    yield return entity.ObjectId;
        }
    }

    public class BlockReference : Entity
    {
        readonly BlockTableRecord block;

        public BlockReference(Point3d position, ObjectId blockTableRecord) : base("INSERT")
        {
            Position = position;
            block = (BlockTableRecord)blockTableRecord.Object;
            ScaleFactors = new Scale3d(1.0);
            AttributeCollection = new AttributeCollection();
        }

        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; }
        public string Name { get { return block.Name; } }
        public AttributeCollection AttributeCollection { get; }

        /// <summary>Scale, then rotation about Z, then the move to Position.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                double c = Math.Cos(Rotation), s = Math.Sin(Rotation);
                Scale3d k = ScaleFactors;
                return new Matrix3d(new double[] { c * k.X, -s * k.Y, 0, Position.X, s * k.X, c * k.Y, 0, Position.Y, 0, 0, k.Z, Position.Z });
            }
        }
    }

    public class AttributeCollection : IEnumerable
    {
        readonly List<AttributeReference> attributes = new List<AttributeReference>();

        public int Count { get { return attributes.Count; } }

        public ObjectId AppendAttribute(AttributeReference attributeToAdd)
        {
            attributes.Add(attributeToAdd);
            return attributeToAdd.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (AttributeReference attribute in attributes)
                yield return attribute.ObjectId;
        }
    }

    public class DBText : Entity
    {
        internal DBText(string dxfName) : base(dxfName) { }
        public string TextString { get; set; }
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public TextHorizontalMode HorizontalMode { get; set; }
        public double Rotation { get; set; }
    }

    public class AttributeDefinition : DBText
    {
        internal AttributeDefinition() : base("ATTDEF") { }
        public string Tag { get; set; }
    }

    public class AttributeReference : DBText
    {
        public AttributeReference() : base("ATTRIB") { }
        public string Tag { get; set; }

        public void SetAttributeFromBlock(AttributeDefinition attributeDefinition, Matrix3d blockTransform)
        {
            Tag = attributeDefinition.Tag;
            TextString = attributeDefinition.TextString;
            HorizontalMode = attributeDefinition.HorizontalMode;
            Position = attributeDefinition.Position.TransformBy(blockTransform);
            AlignmentPoint = attributeDefinition.AlignmentPoint.TransformBy(blockTransform);
        }
    }

    public class TransactionManager
    {
        internal TransactionManager() { }
        public Transaction StartTransaction() { return new Transaction(); }
    }

    /// <summary>Objects live in memory, so GetObject hands out the object itself. Disposed without
    /// Commit, the objects it registered are erased again.</summary>
    public class Transaction : IDisposable
    {
        readonly List<DBObject> created = new List<DBObject>();
        bool committed;

        internal Transaction() { }

        public DBObject GetObject(ObjectId id, OpenMode mode) { return GetObject(id, mode, false); }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.Object.IsErased && !openErased)
                throw new InvalidOperationException("eWasErased");
            // The open mode is ignored here, so an object opened ForRead can still be changed,
            // whereas AutoCAD throws when an object is modified without being opened ForWrite or
            // upgraded.
            return id.Object;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add)
                created.Add(obj);
        }

        public void Commit() { committed = true; }

        public void Dispose()
        {
            // On dispose without Commit, this stub erases only the objects registered as new, so
            // changes made to existing objects, such as an Erase or a new attribute value, are
            // kept; AutoCAD's abort rolls back every change made in the transaction.
            if (!committed)
                foreach (DBObject obj in created)
                    obj.Erase();
        }
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        /// <summary>
        /// The key is fixed in this stub; AutoCAD returns the registry key of the product that is
        /// running.
        /// </summary>
        public string MachineRegistryProductRootKey { get { return @"SOFTWARE\Autodesk\AutoCAD\R20.1\ACAD-E001:409"; } }
    }
}
