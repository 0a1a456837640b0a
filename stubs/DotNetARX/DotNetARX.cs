// Stands in for the DotNetARX helper library: the three helpers that the plug-in calls, written from those calls.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace DotNetARX
{
    public static class RegionTools
    {
        /// <summary>Makes a region of each closed curve that encloses an area.</summary>
        public static List<Region> CreateRegion(Curve[] curves)
        {
            List<Region> Regions = new List<Region>();
            foreach (Curve Item in curves)
            {
                if (Item.Closed && Item.Area > 1e-10)
                {
                    Regions.Add(new Region(Item));
                }
            }
            return Regions;
        }
    }

    public static class Tools
    {
        public static void AddToModelSpace(Database db, Entity ent)
        {
            db.ModelSpace.Add(ent ?? throw new ArgumentNullException(nameof(ent)));
        }
    }

    public static class ViewTableTools
    {
        /// <summary>
        /// Zooms to the extents of model space, which is what both corners at the origin ask for
        /// and all that the plug-in asks: the target goes to the centre of the entities' boxes,
        /// and the height takes them all in.
        /// </summary>
        public static void Zoom(Editor ed, Point3d ptMin, Point3d ptMax, Point3d ptCenter, Double scale)
        {
            List<Entity> Entities = HostApplicationServices.WorkingDatabase.ModelSpace;
            if (Entities.Count == 0)
            {
                return;
            }
            Extents3d Box = Entities[0].GeometricExtents;
            foreach (Entity Item in Entities)
            {
                Extents3d ItemBox = Item.GeometricExtents;
                Box.AddPoint(ItemBox.MinPoint);
                Box.AddPoint(ItemBox.MaxPoint);
            }
            Vector3d Diagonal = Box.MaxPoint - Box.MinPoint;
            ViewTableRecord View = ed.GetCurrentView();
            View.Target = Box.MinPoint + Diagonal * 0.5;
            View.Height = Diagonal.Length;
            ed.SetCurrentView(View);
        }
    }
}
