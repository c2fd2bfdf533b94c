using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using System.IO;
using Autodesk.AutoCAD.Windows;
using System.Collections.ObjectModel;

namespace ZendeNia
{
    /// <summary>
    /// AutoCAD command entry points for the palette, insertion, 2D/3D conversion and the content
    /// report.
    /// </summary>
    class Commands
    {
        #region privateMembers  

        /// <summary>
        /// Static, so one palette is kept for the session and running the command again only shows
        /// it.
        /// </summary>
        private static Autodesk.AutoCAD.Windows.PaletteSet _ps;

        #endregion

        #region Commands

        [CommandMethod("ZENDENIA")]
        public static void EVDERIA()
        {
            // this command creates and shows the main palette UI
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            // Create a singleton so only one palette is created for this command
            if (_ps == null)
            {
                _ps = new PaletteSet("Contoso EVDERIA");
                _ps.Size = new System.Drawing.Size(300, 600);
                _ps.MinimumSize = new System.Drawing.Size(290, 400);
                // Docking is allowed on the left or right side only.
                _ps.DockEnabled = DockSides.Left | DockSides.Right;

                // Create the control
                EVDERIAPaletteControl fps = new EVDERIAPaletteControl();

                // make the windows control into the AutoCAD control
                var host = new System.Windows.Forms.Integration.ElementHost();
                host.AutoSize = true;
                host.Dock = System.Windows.Forms.DockStyle.Fill;
                // The palette takes Windows Forms controls, so the WPF control is hosted in an
                // ElementHost that fills the palette.
                host.Child = fps;

                // Add the control to the palette
                _ps.Add("Contoso EVDERIA", host);
            }

            // set the palette visibility // always visible
            _ps.KeepFocus = true;
            _ps.Visible = true;
        }

        [CommandMethod("EVDERIAInsert")]
        public static void EVDERIAInsert()
        {
            // This command will insert one block with all of its attributes filled in

            if (Program.SelectedProduct == null) {
                // Nothing happens until a product has been chosen on the palette.
                return;
            }

            Program.EVDERIAConfig.CleanTemp();
            Program.SelectedProduct.Insert();
        }

        [CommandMethod("EVDERIAConvertTo3D")]
        public static void EVDERIAConvertTo3D()
        {
            EVDERIAConvertTo(Mode._3D);
        }

        [CommandMethod("EVDERIAConvertTo2D")]
        public static void EVDERIAConvertTo2D()
        {
            EVDERIAConvertTo(Mode._2D);
        }

        private static void EVDERIAConvertTo(Mode dMode)
        {
            // This command will swap out all EVDERIA product blocks that match the current mode to the opposite mode

            // Cleanup any unused blocks before starting
            Program.EVDERIAConfig.CleanTemp();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // set a filter to find only the 2d or 3d evderia blocks
            bool D3 = false;
            if (dMode == Mode._3D)
            {
                D3 = true;
            }
            // Blocks named "P_*" are the 2D versions and "3_*" the 3D versions; converting to 3D
            // selects the 2D ones and the reverse. Only block references with such names can be
            // selected.
            TypedValue[] tvs = new TypedValue[] { new TypedValue((int)DxfCode.Operator, "<and"),
                            new TypedValue((int)DxfCode.Start, "INSERT"),
                            new TypedValue((int)DxfCode.BlockName, D3 ? "P_*" : "3_*"),
                            new TypedValue((int)DxfCode.Operator, "and>")
                        };

            // have the user select the blocks
            PromptSelectionOptions pso = new PromptSelectionOptions();
            if (D3)
            {
                pso.MessageForAdding = "\nSelect 2D Furniture blocks to convert to 3D: ";
            }
            else
            {
                pso.MessageForAdding = "\nSelect 3D Furniture blocks to convert to 2D: ";
            }

            PromptSelectionResult res = ed.GetSelection(pso, new SelectionFilter(tvs));

            if (res.Status != PromptStatus.OK) return;
            // An empty selection returns before any transaction is opened.
            if (res.Value.Count == 0) return;
            SelectionSet ss = res.Value;

            // ok to proceed
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                using (BlockTable bt = trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
                {
                    using (BlockTableRecord bRec = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord)
                    {
                        // show progress bar
                        using (LongOperationManager lo = new LongOperationManager("Converting Blocks (Press ESC to cancel)", ss.Count)) {

                            foreach (SelectedObject so in ss)
                            {
                                // Tick returns false when the user presses ESC; the loop stops,
                                // but the blocks converted so far are still committed below.
                                if (!lo.Tick())
                                {
                                    ed.WriteMessage("\nConversion Cancelled.\n");
                                    break;  //exit if user cancels
                                }

                                // do this one
                                if (so != null)
                                {
                                    // open the selected block reference
                                    BlockReference br = trans.GetObject(so.ObjectId, OpenMode.ForWrite) as BlockReference;

                                    // assign the atribute values to strings
                                    AttributeValues av = new AttributeValues(br, trans);

                                    // Blocks whose catalog code or part number is not in the
                                    // loaded libraries are skipped without a message.
                                    if (av.ValidBlock)
                                    {
                                        // find the base library
                                        if (Program.Libraries.ContainsKey(av.CatCode) && Program.Libraries[av.CatCode].ProductMap.ContainsKey(av.PartNumber))
                                        {
                                            // get the product from the library
                                            Product p = Program.Libraries[av.CatCode].ProductMap[av.PartNumber];
                                            if (D3)
                                            {
                                                // only convert if the library has included 3D geom
                                                if (Program.Libraries[av.CatCode].Include3D)
                                                {
                                                    p.ConvertTo3D(trans, bt, bRec, br, av);
                                                }
                                            }
                                            else
                                            {
                                                p.ConvertTo2D(trans, bt, bRec, br, av);
                                            }
                                        }
                                    }
                                }

                            }

                            // Commit the changes  
                            trans.Commit();
                            // Returning from inside the using blocks still disposes the progress
                            // bar, the block table objects and the transaction.
                            return;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Quantities are summed per part number over model space, then turned into whole packages,
        /// so the qty shown in the report is a package count, not a piece count.
        /// </summary>
        [CommandMethod("EVDERIAReport")]
        public static void EVDERIAReport()
        {
            // This command creates a contents report
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // hash of part numbers and descriptions
            Dictionary<string, AttributeValues> partList = new Dictionary<string, AttributeValues>();
            // bindable list of part attributes
            ObservableCollection<AttributeValues> contentList = new ObservableCollection<AttributeValues>();

            // to itterate the block table and extract the evderia graphics
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                using (BlockTable bt = trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
                {
                    using (BlockTableRecord bRec = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord)
                    {
                        // Only entities directly in model space are counted; references nested in
                        // other blocks or placed in paper space are not.
                        foreach (ObjectId id in bRec)
                        {
                            using (Entity ent = trans.GetObject(id, OpenMode.ForRead, false) as Entity)
                            {
                                if (ent is BlockReference)
                                {
                                    // parse attributes into a structure
                                    AttributeValues av = new AttributeValues(ent as BlockReference, trans);
                                    if (!av.ValidBlock) continue; // not a EVDERIA block

                                    // get the description
                                    if (Program.Libraries.ContainsKey(av.CatCode) && Program.Libraries[av.CatCode].ProductMap.ContainsKey(av.PartNumber))
                                    {
                                        av.Description = Program.Libraries[av.CatCode].ProductMap[av.PartNumber].Description;
                                    }
                                    else
                                    {
                                        av.Description = "";
                                    }

                                    // add to the collection
                                    if (partList.ContainsKey(av.PartNumber))
                                    {
                                        partList[av.PartNumber].qty += av.qty;
                                    }
                                    else
                                    {
                                        contentList.Add(av);
                                        partList.Add(av.PartNumber, av);
                                    }
                                }

                                // dont do anything if its not a block;
                            } //outer using
                        } // foreach in block table
                        trans.Commit();
                    }
                }
            }
           
            // fix any specified items that dont meet the package count const(round up to the nearest package)
            foreach (var kvp in partList)
            {
                // Rounds up to whole packages: 7 pieces with PackageCount 4 give ceil(1.75) = 2.
                // A row not found in the loaded libraries keeps its piece count and an empty
                // description. A PackageCount of 0 yields infinity, which Convert.ToInt32 rejects.
                if (Program.Libraries.ContainsKey(kvp.Value.CatCode) && Program.Libraries[kvp.Value.CatCode].ProductMap.ContainsKey(kvp.Key))
                    kvp.Value.qty = System.Convert.ToInt32(Math.Ceiling(System.Convert.ToDouble(kvp.Value.qty) / System.Convert.ToDouble(Program.Libraries[kvp.Value.CatCode].ProductMap[kvp.Key].PackageCount)));
            }

            // create the window
            var ContentWindow = new ContentReport();
            // Drawing path without its extension, used as the default name in the export dialogs.
            ContentWindow.FileName = Path.ChangeExtension(doc.Database.Filename, null);
            ContentWindow.contentList = contentList;
            // show the window (non-modal)
            ContentWindow.Show();
        }



        #endregion

    }
}
