/*
 * Declares the delegate signatures for the events the drawing control raises, and a serializable
 * container for a drawing's state. Saving builds a SaveClassDrawing from a UserGraphics, which
 * packs the layer list, view centre and pixel sizes into objList by fixed position and keeps the
 * object database in its own field. Loading lets the serializer create the instance through the
 * parameterless constructor, then Deserialize writes each stored value back onto the control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalvaVia;
using SiGraphic;
using System.Drawing.Printing;
using System.Drawing;

namespace SiDraw
{
    // Drawing is finished
    public delegate void UserGraphicsEndOfOperationEvent(UserGraphics.OperationMode opMode, SiGeoObjectList addList, SiGeoObjectList removeList);

    // Drawing is stopped unsuccessfully
    public delegate void UserGraphicsEscapeOperationEvent(UserGraphics.OperationMode opMode);

    // User get angle
    public delegate void UserGraphicsGetAngleEvent(SiPoint p, double angle);

    // User get double value
    public delegate void UserGraphicsGetDistanceEvent(double real);

    // User get int
    public delegate void UserGraphicsGetIntEvent(int i);

    // User get point
    public delegate void UserGraphicsGetPointEvent(SiPoint p);

    public delegate void UserGraphicsGetRealEvent(double real);

    /// <summary>
    /// Carries a picked scan point as a PointXYZC rather than an SiPoint.
    /// </summary>
    public delegate void UserGraphicsGetScanPointEvent(PointXYZC scanPoint);

    public delegate void UserGraphicsGetTextEvent(string txt);

    // Panel with coordinates is switched off
    public delegate void UserGraphicsInfoPanelSwitchedOffEvent();

    // A layer is added
    public delegate void UserGraphicsLayerAddedEvent();

    // Drawing name changed
    public delegate void UserGraphicsDrawingNameChanged(string fileName);

    // User got point
    public delegate void UserGraphicsMouseCoordinateEvent(SiPoint pMouse);

    // User selected objects
    public delegate void UserGraphicsObjectsSelectedEvent(SiGeoObjectList list);
 
    // User selected a geoObject
    public delegate void UserGraphicsSelectOneObjectEvent(SiGeoObject obj, SiPoint p);
    
    // User gave window
    public delegate void UserGraphicsSelectWindowEvent(SiGeoPolyline poly);

    // view has changed
    public delegate void UserGraphicsView2D3DChangedEvent(bool viewNormal);

    /// <summary>
    /// class of drawing to be serialized
    /// </summary>

    [Serializable]
    public class SaveClassDrawing
    {
        // first element ist LayerList
        public List<object> objList;

        // objects of type SiGeoObject
        public SiGeoObjectList geoObjectList = null;

        /// <summary>
        /// constructor for deserialation
        /// </summary>

        public SaveClassDrawing()
        {
        }

        /// <summary>
        /// constructor for serialization
        /// </summary>

        public SaveClassDrawing(UserGraphics parent)
        {
            objList = new List<Object>();

            // The position in objList is the contract with Deserialize: index 0 is the layers, 1
            // FrameCen, 2 PixelSizeX and 3 PixelSizeY. Inserting or reordering items breaks the
            // loading of drawings saved before the change.
            objList.Add(parent.LayerList);
            objList.Add(parent.Graf.FrameCen);
            objList.Add(parent.Graf.PixelSizeX);
            objList.Add(parent.Graf.PixelSizeY);

            geoObjectList = parent.GeoDatabase;
        }

        /// <summary>
        /// during deserialization the objects are recreated
        /// </summary>

        public void Deserialize(UserGraphics parent)
        {
            // Each read is guarded by Count, so a list of two items restores layers and FrameCen
            // and leaves both pixel sizes as they are on the control. The casts need items of the
            // stored types (SiLayerList, PointF, double), otherwise an InvalidCastException is
            // thrown.
            if (objList.Count > 0) parent.LayerList = (SiLayerList)objList[0];
            if (objList.Count > 1) parent.Graf.FrameCen = (PointF)objList[1];
            if (objList.Count > 2) parent.Graf.PixelSizeX = (double)objList[2];
            if (objList.Count > 3) parent.Graf.PixelSizeY = (double)objList[3];

            // Set last and without a check, so a null geoObjectList is passed to the GeoDatabase
            // setter as well.
            parent.GeoDatabase = geoObjectList;
        }
    }

}
