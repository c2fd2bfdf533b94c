using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace ZendeNia
{
    /// <summary>
    /// Holds the attribute values of one furniture block reference, read from its attribute tags
    /// and written back onto a replacement reference. The report also uses one instance per part
    /// number as a row, adding quantities into qty.
    /// </summary>
    public class AttributeValues
    {
        public AttributeValues(BlockReference bref, Transaction tr)
        {
            // This function parses the attribute tags in the selected block reference into the value members

            // if this block is in one of the EVDERIA libraries, it will have a set of attribute references
            // this function retrieves the attribute tag name and assigns the value to the corresponding property

            ValidBlock = false;
            // Tags not listed below are ignored, and if a tag occurs twice the later value wins.
            // An absent tag leaves its property null, and qty stays 0 without QUANTITY.
            foreach (ObjectId id in bref.AttributeCollection)
            {
                using (AttributeReference ar = tr.GetObject(id, OpenMode.ForRead) as AttributeReference)
                {
                    switch (ar.Tag)
                    {
                        case "MFGCODE":
                            MfgCode = (ar as DBText).TextString;
                            break;

                        case "CATALOGCODE":
                            CatCode = (ar as DBText).TextString;
                            break;

                        case "PARTNUMBER":
                            PartNumber = (ar as DBText).TextString;
                            break;

                        case "QUANTITY":
                            Quantity = (ar as DBText).TextString;
                            // A QUANTITY text that is not a whole number counts as 0, as an absent
                            // one does.
                            int parsed;
                            qty = int.TryParse(Quantity, out parsed) ? parsed : 0;
                            break;

                        case "DEFAULTHEIGHT":
                            DefaultHeight = (ar as DBText).TextString;
                            break;

                        case "TAG":
                            Tag = (ar as DBText).TextString;
                            TagPos = (ar as DBText).Position;
                            AlignmentPos = (ar as DBText).AlignmentPoint;
                            break;

                        case "GENERICCODE":
                            GenericCode = (ar as DBText).TextString;
                            break;
                    } // switch (ar.Tag)
                } // using (AttributeReference ar = tr.GetObject(id, OpenMode.ForRead) as AttributeReference)
            }  // foreach (ObjectId id in bref.AttributeCollection)
            // Catalog code and part number are the two keys used to look a product up in
            // Program.Libraries, so a block lacking either is not treated as a furniture block.
            if (!string.IsNullOrEmpty(CatCode) && !string.IsNullOrEmpty(PartNumber))
            {
                ValidBlock = true;
            }
        } // public AttributeValues(BlockReference bref, Transaction tr)

        public string MfgCode { get; set; }
        public string CatCode { get; set; }
        public string PartNumber { get; set; }
        public string Quantity { get; set; }
        public int qty { get; set; }  // alway an int to make math operations easier
        public string DefaultHeight { get; set; }
        public string Tag { get; set; }
        public string GenericCode { get; set; }
        public Point3d TagPos { get; set; }
        public Point3d AlignmentPos { get; set; }

        public bool ValidBlock { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Description must be set before this is read. The list always holds at least one line.
        /// </summary>
        public List<string> WrapDescription
        {
            get
            {
                // this function returns a list of wordwrapped Description at 30 characters
                List<string> wrap = new List<string>();
                if (Description.Length <= 30)
                {
                    // no wordwrap needed
                    wrap.Add(Description);
                }
                else
                {
                    // chop it up
                    string descr = Description;
                    while (descr.Length > 30)
                    {
                        // look for the last space before character 30
                        var spacex = descr.LastIndexOf(' ', 30);
                        // A space at index 0 is not used, since it would emit an empty line.
                        if (spacex > 0)
                        {
                            // got it, chop it up
                            wrap.Add(descr.Substring(0, spacex));
                            descr = descr.Substring(spacex + 1);
                        }
                        else
                        {
                            // no spaces in first 30 chars? well then lets find the first space
                            var spacex2 = descr.IndexOf(' ', 30);
                            if (spacex2 < 0)
                            {
                                // no spaces at all so we get out of the while loop and show everything
                                break;
                            }
                            // found one, wrap it
                            wrap.Add(descr.Substring(0, spacex2));
                            descr = descr.Substring(spacex2 + 1);
                        }
                    }
                    // get last chunk
                    wrap.Add(descr);
                }
                return wrap;
            }

        }

        /// <summary>
        /// The reference must already be open for write in the transaction, since attributes are
        /// appended to it.
        /// </summary>
        public void AddAttributes(BlockTableRecord ibase, BlockTableRecord bdef, BlockReference bref, Transaction tr)
        {
            // This function writes the attribute values to a new block reference based on the passed parameters

            // iterate the attribute tags in bdef
            foreach (ObjectId id in bdef)
            {
                var atts = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                if (atts != null)
                {
                    // got an attribute, create a new reference for it
                    AttributeReference ar = new AttributeReference();
                    // Copies the definition's text settings placed by the reference's transform;
                    // tags not handled in the switch keep the definition's default text.
                    ar.SetAttributeFromBlock(atts, bref.BlockTransform);
                    // set the attributes
                    ar.Position = new Point3d(TagPos.X, TagPos.Y, 0.0);
                    // Left-justified text is placed by Position alone; other justifications are
                    // placed by the alignment point.
                    if (atts.HorizontalMode != TextHorizontalMode.TextLeft)
                    {
                        ar.AlignmentPoint = new Point3d(AlignmentPos.X, AlignmentPos.Y, 0.0);
                    }
                    switch (atts.Tag)
                    {
                        case "MFGCODE":
                            ar.TextString = MfgCode;
                            break;

                        case "CATALOGCODE":
                            ar.TextString = CatCode;
                            break;

                        case "PARTNUMBER":
                            ar.TextString = PartNumber;
                            break;

                        case "QUANTITY":
                            ar.TextString = Quantity;
                            break;

                        case "DEFAULTHEIGHT":
                            ar.TextString = DefaultHeight;
                            break;

                        case "TAG":
                            ar.TextString = Tag;
                            break;

                        case "GENERICCODE":
                            ar.TextString = GenericCode;
                            break;
                    }// switch (atts.Tag)
                    // add the attribute to the refernce
                    bref.AttributeCollection.AppendAttribute(ar);
                    // The attribute is appended to the reference before the transaction registers
                    // it.
                    tr.AddNewlyCreatedDBObject(ar, true);
                }
            }
        }
    }
}
