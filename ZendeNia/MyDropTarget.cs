/*
 * Receives drops from the palette's product tree and reacts by queueing the EVDERIAInsert command
 * in the active document; the dragged data in the event is not read.
 */
using System;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using appServices = Autodesk.AutoCAD.ApplicationServices;
using System.Runtime.InteropServices;


namespace ZendeNia
{
    public class MyDropTarget : DropTarget
    { 
        public override void OnDrop(System.Windows.Forms.DragEventArgs e)
        {
            Document doc = appServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The trailing space acts as Enter, so the command runs once AutoCAD is idle instead
            // of waiting at the prompt.
            doc.SendStringToExecute("EVDERIAInsert ", true, false, false);
            // Focus goes back to the drawing so EVDERIAInsert receives keyboard input.
            SetFocus(doc.Window.Handle);
        }

        //http://pinvoke.net/default.aspx/user32.SetFocus
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        extern static IntPtr SetFocus(IntPtr hWnd);

    }
}
