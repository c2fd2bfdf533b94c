using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace ZendeNia
{
    /// <summary>
    /// An individual Product of a library, inserted into the drawing as block P_ + PartNumber (2D)
    /// or 3_ + PartNumber (3D)
    /// </summary>
    public class Product : ISearchable, INotifyPropertyChanged
    {
        private bool show;
        private bool isExpanded;
        private string partNumber;
        private string description;
        private int quantity;
        private string defaultHeight;
        private string blockName2d;
        private string blockName3d;
        private string genericCode;
        private string catCode;
        private string dnameo2d;
        private string dnameo3d;
        private int packageCount;

        #region Implements the INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// To hide this item or not
        /// </summary>
        public bool Show
        {
            get { return show; }
            set
            {
                if (show == value) return;
                show = value;
                OnPropertyChanged("Show");
            }
        }

        /// <summary>
        /// Expanded or not
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// The part number for the Product
        /// </summary>
        public string PartNumber
        {
            get { return partNumber; }
            set
            {
                if (String.Equals(partNumber, value, StringComparison.Ordinal)) return;
                partNumber = value;
                OnPropertyChanged("PartNumber");
            }
        }

        /// <summary>
        /// The description of the Product
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (String.Equals(description, value, StringComparison.Ordinal)) return;
                description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// the quantity to insert
        /// </summary>
        public int Quantity
        {
            get { return quantity; }
            set
            {
                if (quantity == value) return;
                quantity = value;
                OnPropertyChanged("Quantity");
            }
        }

        /// <summary>
        /// Height to insert the drawing in modelspace, only used w/ 3d drawings
        /// </summary>
        public string DefaultHeight
        {
            get { return defaultHeight; }
            set
            {
                if (String.Equals(defaultHeight, value, StringComparison.Ordinal)) return;
                defaultHeight = value;
                OnPropertyChanged("DefaultHeight");
            }
        }

        /// <summary>
        /// the block name to create for the 2d drawing, generally P_ + PartNumber
        /// </summary>
        public string BlockName2d
        {
            get { return blockName2d; }
            set
            {
                if (String.Equals(blockName2d, value, StringComparison.Ordinal)) return;
                blockName2d = value;
                OnPropertyChanged("BlockName2d");
            }
        }

        /// <summary>
        /// the block name to create for the 3d drawing, generally 3_ + PartNumber
        /// </summary>
        public string BlockName3d
        {
            get { return blockName3d; }
            set
            {
                if (String.Equals(blockName3d, value, StringComparison.Ordinal)) return;
                blockName3d = value;
                OnPropertyChanged("BlockName3d");
            }
        }

        /// <summary>
        /// When the manufacturer supplied code used, this is the code
        /// </summary>
        public string GenericCode
        {
            get { return genericCode; }
            set
            {
                if (String.Equals(genericCode, value, StringComparison.Ordinal)) return;
                genericCode = value;
                OnPropertyChanged("GenericCode");
            }
        }

        /// <summary>
        /// The catalog code, written on the blocks so the product can be found in its library again
        /// </summary>
        public string CatCode
        {
            get { return catCode; }
            set
            {
                if (String.Equals(catCode, value, StringComparison.Ordinal)) return;
                catCode = value;
                OnPropertyChanged("CatCode");
            }
        }

        /// <summary>
        /// The name of the 2d drawing in the library's archives
        /// </summary>
        public string dname2d
        {
            get { return dnameo2d; }
            set
            {
                if (String.Equals(dnameo2d, value, StringComparison.Ordinal)) return;
                dnameo2d = value;
                OnPropertyChanged("dname2d");
            }
        }

        /// <summary>
        /// the name of the 3d drawing in the library's archives
        /// </summary>
        public string dname3d
        {
            get { return dnameo3d; }
            set
            {
                if (String.Equals(dnameo3d, value, StringComparison.Ordinal)) return;
                dnameo3d = value;
                OnPropertyChanged("dname3d");
            }
        }

        /// <summary>
        /// the number of pieces in one package, the report rounds quantities up to whole packages
        /// </summary>
        public int PackageCount
        {
            get { return packageCount; }
            set
            {
                if (packageCount == value) return;
                packageCount = value;
                OnPropertyChanged("PackageCount");
            }
        }
        #endregion

        #region variables
        /// <summary>
        /// General constructor
        /// </summary>
        public Product(string pPartNumber, string catCode)
        {
            this.PartNumber = pPartNumber.Trim();
            this.Description = "";
            this.BlockName2d = "P_" + PartNumber;
            this.BlockName3d = "3_" + PartNumber;
            this.GenericCode = "";
            this.DefaultHeight = "0";
            this.CatCode = catCode;
            this.Show = true;
            this.Quantity = 1;
            this.PackageCount = 1;
        }

        /// <summary>
        /// Determines if part should be shown in search, checks the part number or description
        /// for a match ignoring case.
        /// </summary>
        public bool Search(string searchString)
        {
            if (String.IsNullOrEmpty(searchString) ||
                PartNumber.ToUpper().Contains(searchString.ToUpper()) || Description.ToUpper().Contains(searchString.ToUpper()))
                Show = true;
            else
                Show = false;
            return Show;
        }

        /// <summary>
        /// Refreshes the view
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Determines if it should be expanded or not.
        /// </summary>
        public void ExpandShown()
        {
            IsExpanded = Show;
        }
        #endregion

        #region drawing functions
        /// <summary>
        /// Inserts the 2d block at a point the user picks, scaled by Program.ScaleFactor, fills in its
        /// attributes and lets the user rotate it; nothing is kept unless the rotation ends OK.
        /// </summary>
        public void Insert()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (!bt.Has(BlockName2d) && !DefineBlock(doc.Database, BlockName2d, Program.EVDERIAConfig.Get2dDrawing(dname2d, dname3d, CatCode)))
                    return;

                Matrix3d ucs = ed.CurrentUserCoordinateSystem;
                PromptPointResult ppr = ed.GetPoint("\nSpecify insertion point: ");
                if (ppr.Status != PromptStatus.OK)
                    return;

                BlockTableRecord modelSpace = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                BlockTableRecord bdef = tr.GetObject(bt[BlockName2d], OpenMode.ForRead) as BlockTableRecord;
                BlockReference br = new BlockReference(ppr.Value.TransformBy(ucs), bt[BlockName2d]);
                br.ScaleFactors = new Scale3d(Program.ScaleFactor);
                modelSpace.AppendEntity(br);
                tr.AddNewlyCreatedDBObject(br, true);

                // one attribute reference for each attribute definition, the jig moves them with the block
                Dictionary<ObjectId, JigAttInfo> attInfo = new Dictionary<ObjectId, JigAttInfo>();
                foreach (ObjectId id in bdef)
                {
                    AttributeDefinition ad = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                    if (ad == null)
                        continue;
                    AttributeReference ar = new AttributeReference();
                    ar.SetAttributeFromBlock(ad, br.BlockTransform);
                    switch (ad.Tag)
                    {
                        case "CATALOGCODE":
                            ar.TextString = CatCode;
                            break;
                        case "PARTNUMBER":
                            ar.TextString = PartNumber;
                            break;
                        case "QUANTITY":
                            ar.TextString = Quantity.ToString();
                            break;
                        case "DEFAULTHEIGHT":
                            ar.TextString = DefaultHeight;
                            break;
                        case "GENERICCODE":
                            ar.TextString = GenericCode;
                            break;
                    }
                    br.AttributeCollection.AppendAttribute(ar);
                    tr.AddNewlyCreatedDBObject(ar, true);
                    attInfo.Add(ar.ObjectId, new JigAttInfo(ad.Position, ad.AlignmentPoint, ad.HorizontalMode != TextHorizontalMode.TextLeft));
                }

                CRotateJig jig = new CRotateJig(tr, br, attInfo, ucs);
                if (jig.Run() == PromptStatus.OK)
                    tr.Commit();
            }
        }

        /// <summary>
        /// Replaces the 2d block reference br with the 3d block, raised by DefaultHeight
        /// </summary>
        public void ConvertTo3D(Transaction tr, BlockTable bt, BlockTableRecord modelSpace, BlockReference br, AttributeValues av)
        {
            if (!bt.Has(BlockName3d) && !DefineBlock(bt.Database, BlockName3d, Program.EVDERIAConfig.Get3dDrawing(dname2d, dname3d, CatCode)))
                return;
            Replace(tr, bt[BlockName3d], modelSpace, br, av, Convert.ToDouble(DefaultHeight) * br.ScaleFactors.Z);
        }

        /// <summary>
        /// Replaces the 3d block reference br with the 2d block, at Z 0
        /// </summary>
        public void ConvertTo2D(Transaction tr, BlockTable bt, BlockTableRecord modelSpace, BlockReference br, AttributeValues av)
        {
            if (!bt.Has(BlockName2d) && !DefineBlock(bt.Database, BlockName2d, Program.EVDERIAConfig.Get2dDrawing(dname2d, dname3d, CatCode)))
                return;
            Replace(tr, bt[BlockName2d], modelSpace, br, av, 0.0);
        }

        /// <summary>
        /// Defines block blockName from the drawing file; false when there is no file
        /// </summary>
        private static bool DefineBlock(Database db, string blockName, string fileName)
        {
            if (fileName == null)
                return false;
            using (Database source = new Database(false, true))
            {
                source.ReadDwgFile(fileName, FileShare.Read, true, "");
                db.Insert(blockName, source, true);
            }
            return true;
        }

        /// <summary>
        /// Places the block at br's X and Y with br's rotation and scale, copies br's attribute values
        /// onto it and erases br
        /// </summary>
        private static void Replace(Transaction tr, ObjectId blockId, BlockTableRecord modelSpace, BlockReference br, AttributeValues av, double z)
        {
            BlockTableRecord bdef = tr.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord;
            BlockReference nbr = new BlockReference(new Point3d(br.Position.X, br.Position.Y, z), blockId);
            nbr.Rotation = br.Rotation;
            nbr.ScaleFactors = br.ScaleFactors;
            modelSpace.AppendEntity(nbr);
            tr.AddNewlyCreatedDBObject(nbr, true);
            av.AddAttributes(modelSpace, bdef, nbr, tr);
            br.Erase();
        }
        #endregion

        /// <summary>
        /// Called when a properties values are changed
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
