/*
 * Reads an XML command file and builds AutoCAD 3D solids and view settings from it. The
 * DRARAVO_Exceute command asks for a path and passes it to Exceute. Exceute loads the XML and
 * walks the children of the DRARAVO_ACAD root, sending View nodes to ExecuteView and Element nodes
 * to ExecuteElement. Element type 1 extrudes one cross-section from the start point over the
 * start-to-end distance. Types 2 and 3 loft a start section to an end section, placed by
 * GetTranslateMatrix or GetTranslateMatrixForSecOfZ. Each finished solid goes into model space of
 * the working database in its own committed transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using DBPoint = Autodesk.AutoCAD.DatabaseServices.DBPoint;
using EXC = Autodesk.AutoCAD.Runtime.Exception;
using System.Xml;
using ADBLINE = System.Collections.Generic.List<Autodesk.AutoCAD.DatabaseServices.Entity>;
using ADBPLINE = System.Collections.Generic.List<Autodesk.AutoCAD.DatabaseServices.Polyline>;
using ADBREG = System.Collections.Generic.List<Autodesk.AutoCAD.DatabaseServices.Region>;
using System.IO;

namespace PelbeZo
{
    class Func
    {
    }

    /// <summary>
    /// Has no fields, so each call works only from its arguments and the active document, and the
    /// command can be run any number of times.
    /// </summary>
    public class DRARAVO_ACAD
    {
        /// <summary>
        /// Registers the method as an AutoCAD command under exactly this name.
        /// </summary>
        [CommandMethod("DRARAVO_Exceute")]
        public void DRARAVO_Exceute()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptStringOptions PsOption = new PromptStringOptions("\n请输入文件名");
            // Lets the path contain spaces; otherwise the first space would end the input.
            PsOption.AllowSpaces = true;
            PromptResult pr = ed.GetString(PsOption);
            // A cancelled or otherwise non-OK prompt does nothing and runs no file.
            if (pr.Status == PromptStatus.OK)
            {
                String FileName = pr.StringResult;
                Exceute(FileName);
            }
        }

        /// <summary>
        /// Runs every View and Element child of the DRARAVO_ACAD root in file order. Other child
        /// names run nothing and are reported as failed. Each child must
        /// carry a Name attribute, because every report line reads it. A failure in one child is
        /// reported, and the loop then moves on to the next.
        /// </summary>
        public bool Exceute(String FileName)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            if (!File.Exists(FileName))
            {
                ed.WriteMessage("\n文件“" + FileName + "”不存在.\n");
                return false;
            }
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched
            // during Load.
            xDoc.XmlResolver = null;
            try
            {
                xDoc.Load(FileName);
            }
            catch
            {
                ed.WriteMessage("\n文件“" + FileName + "”格式不正确，导入失败.\n");
                return false;
            }
            // On the document, a bare name matches only a root element called DRARAVO_ACAD; any
            // other root is reported as an empty file.
            XmlNode DRARAVO_ACAD = xDoc.SelectSingleNode("DRARAVO_ACAD");
            if (DRARAVO_ACAD == null)
            {
                ed.WriteMessage("文件为空.\n");
                return false;
            }
            XmlNodeList NodeList = DRARAVO_ACAD.ChildNodes;
            String NodeTypeString = "";
            Boolean ExeReault = false;
            // Screen refresh is on by default. Convert.ToBoolean accepts "true"/"false" in any
            // case, and other text throws here, outside the per-child try.
            Boolean UpdataScreen = true;
            XmlAttribute UpdataScreenattr = DRARAVO_ACAD.Attributes["UpdateScreen"];
            if (UpdataScreenattr != null)
            {
                UpdataScreen = Convert.ToBoolean(UpdataScreenattr.Value);
            }
            foreach (XmlNode node in NodeList)
            {
                try
                {
                    // Set before any work so that the catch block reports the type of the child
                    // that failed.
                    NodeTypeString = node.Name;
                    // Reset for each child so that a child with another name reports failure
                    // instead of carrying over the previous child's result.
                    ExeReault = false;
                    if (NodeTypeString == "Element")
                    {
                        ExeReault = ExecuteElement(node, ed);
                        if (UpdataScreen)
                        {
                            // After each Element, issues the same Zoom call the View handler uses
                            // for its ZoomExtents action.
                            DotNetARX.ViewTableTools.Zoom(ed, Point3d.Origin, Point3d.Origin, Point3d.Origin, 1.0);
                        }
                    }
                    else if (NodeTypeString == "View")
                    {
                        ExeReault = ExecuteView(node, ed);
                    }
                    if (ExeReault)
                    {
                        ed.WriteMessage("命令：" + NodeTypeString + "-" + node.Attributes["Name"].Value + " 执行成功.\n");
                    }
                    else
                    {
                        ed.WriteMessage("命令：" + NodeTypeString + "-" + node.Attributes["Name"].Value + " 执行失败.\n");
                    }
                }
                catch (System.Exception err)
                {
                    ed.WriteMessage("命令：" + NodeTypeString + "-" + node.Attributes["Name"].Value + "发生错误，信息：" + err.Message + "\n");
                }
                // Runs after every child, including ones that threw.
                if (UpdataScreen)
                {
                    ed.UpdateScreen();
                }
            }
            // True means only that the file loaded and was walked, not that every child succeeded.
            return true;
        }


        /// <summary>
        /// The Direction child is optional and needs X, Y and Z attributes. The Action attribute is
        /// required, because it is read unconditionally, and a missing one throws into Exceute's
        /// catch. Returns true for any non-null node.
        /// </summary>
        private bool ExecuteView(XmlNode Node, Editor ed)
        {
            if (Node == null)
            {
                ed.WriteMessage("设置视图，该节点为空.\n");
                return false;
            }
            XmlNode Direction = Node.SelectSingleNode("Direction");
            if (Direction != null)
            {
                // The current view is fetched as a record, changed, and written back with
                // SetCurrentView; changing the record alone does not alter the display.
                ViewTableRecord View = ed.GetCurrentView();
                View.ViewDirection = new Vector3d(Convert.ToDouble(Direction.Attributes["X"].Value), Convert.ToDouble(Direction.Attributes["Y"].Value), Convert.ToDouble(Direction.Attributes["Z"].Value));
                ed.SetCurrentView(View);
            }
            if (Node.Attributes["Action"].Value == "ZoomExtents")
            {
                DotNetARX.ViewTableTools.Zoom(ed, Point3d.Origin, Point3d.Origin, Point3d.Origin, 1.0);
            }
            return true;
        }

        /// <summary>
        /// Type 1 extrudes a single section. Type 2 lofts two sections placed by
        /// GetTranslateMatrix. Type 3 lofts two sections placed by GetTranslateMatrixForSecOfZ. Any
        /// other number builds nothing and returns true, so it is reported as a success.
        /// </summary>
        public bool ExecuteElement(XmlNode Node, Editor ed)
        {
            if (Node == null)
            {
                ed.WriteMessage("添加对象，该节点为空.\n");
                return false;
            }
            Int32 ElementType = Convert.ToInt32(Node.Attributes["ElementType"].Value);
            if (ElementType == 1)
            {
                return AddElementOfSingleSec(Node, ed);
            }
            else if (ElementType == 2)
            {
                return AddElementOfDoubleSec(Node, ed, false);
            }
            else if (ElementType == 3)
            {
                return AddElementOfDoubleSec(Node, ed, true);
            }
            return true;
        }

        /// <summary>
        /// Expected shape: the node's first child holds SectionLine children, each SectionLine
        /// holds closed loops, and each loop holds points with X, Y and B. Within a SectionLine,
        /// the first loop that forms a region is the outer boundary and later ones are subtracted
        /// as holes. Each SectionLine's region is extruded, and the solids are united into one.
        /// </summary>
        private bool AddElementOfSingleSec(XmlNode Node, Editor ed)
        {
            Point3d StartPoint = new Point3d(Convert.ToDouble(Node.Attributes["StartPointX"].Value), Convert.ToDouble(Node.Attributes["StartPointY"].Value), Convert.ToDouble(Node.Attributes["StartPointZ"].Value));
            Point3d EndPoint = new Point3d(Convert.ToDouble(Node.Attributes["EndPointX"].Value), Convert.ToDouble(Node.Attributes["EndPointY"].Value), Convert.ToDouble(Node.Attributes["EndPointZ"].Value));
            Int32 ProjectionPlane = Convert.ToInt32(Node.Attributes["ProjectionPlane"].Value);
            Double YAngle = Convert.ToDouble(Node.Attributes["YAngle"].Value);
            // Optional and true by default. It sets the direction of the quarter turn that derives
            // the section's X axis from its Y axis in the matrix.
            Boolean SectionIsFrontToBack = true;
            if (Node.Attributes["SecIsFrontToBack"] != null)
            {
                SectionIsFrontToBack = Convert.ToBoolean(Node.Attributes["SecIsFrontToBack"].Value);
            }
            // Places the section with its local origin on the start point, so the extrusion starts
            // there.
            Matrix3d MatrixTrans = GetTranslateMatrix(StartPoint, EndPoint, ProjectionPlane, YAngle, true, SectionIsFrontToBack);
            // Only the first child is read as the section; any later children are ignored.
            XmlNode SecLineNode = Node.FirstChild;
            if (SecLineNode == null)
            {
                ed.WriteMessage("截面为空.\n");
                return false;
            }
            Double Bulge = 0.0;
            Int32 i = 0;
            ADBREG SecRegList = new ADBREG();
            foreach (XmlNode SectionLine in SecLineNode.ChildNodes)
            {
                Region SectionReg = null;
                foreach (XmlNode Section in SectionLine.ChildNodes)
                {
                    // The vertex index restarts for each loop, so every polyline is built from
                    // index 0.
                    i = 0;
                    Polyline pl = new Polyline();
                    foreach (XmlNode pt in Section.ChildNodes)
                    {
                        Point2d pt2 = new Point2d(Convert.ToDouble(pt.Attributes["X"].Value), Convert.ToDouble(pt.Attributes["Y"].Value));
                        // B is the AutoCAD bulge of the segment leaving this vertex: 0 is
                        // straight, 1 is a semicircle, and negative values arc the other way.
                        Bulge = Convert.ToDouble(pt.Attributes["B"].Value);
                        pl.AddVertexAt(i, pt2, Bulge, 0, 0);
                        i++;
                    }
                    // Closing adds the segment from the last vertex back to the first, using the
                    // last point's bulge, so that the loop can bound a region.
                    pl.Closed = true;
                    Curve[] crvSet = new Curve[] { pl };
                    ADBREG plRegSet = DotNetARX.RegionTools.CreateRegion(crvSet);
                    // Only a loop that yields exactly one region is used. Zero or several regions
                    // print a message, and that loop is neither the boundary nor a hole.
                    if (plRegSet.Count == 1)
                    {
                        if (SectionReg == null)
                        {
                            SectionReg = plRegSet[0];
                        }
                        else
                        {
                            // Subtracts in place, so SectionReg accumulates all holes of this
                            // SectionLine.
                            SectionReg.BooleanOperation(BooleanOperationType.BoolSubtract, plRegSet[0]);
                        }
                    }
                    else
                    {
                        ed.WriteMessage("轮廓线生成面域失败.\n");
                    }
                }
                // One entry per SectionLine in file order, so RegNumber in later messages matches
                // that order.
                SecRegList.Add(SectionReg);
            }
            Region SecReg = null;
            // Straight-line distance is the extrusion height. For example, start (0,0,0) and end
            // (3,4,0) give 5. The matrix points the region's normal along the start-to-end
            // direction, so the prism reaches the end point.
            Double Length = StartPoint.DistanceTo(EndPoint);
            Solid3d SectionOld = null;
            Solid3d SectionNew = null;
            // The first extruded solid becomes the accumulator, and each later one is united into
            // it.
            for (Int32 RegNumber = 0; RegNumber < SecRegList.Count; RegNumber++)
            {
                SecReg = SecRegList[RegNumber];
                SecReg.TransformBy(MatrixTrans);
                SectionNew = new Solid3d();
                try
                {
                    // A taper of 0.0 gives straight sides, so each cross-section stays the same
                    // size along the length.
                    SectionNew.Extrude(SecReg, Length, 0.0);
                }
                catch (EXC e)
                {
                    ed.WriteMessage("面域 " + RegNumber.ToString() + "拉伸实体失败," + e.Message + "\n");
                    // Returns before anything is added to the drawing, so a failed element leaves
                    // no partial solid.
                    return false;
                }
                if (RegNumber == 0)
                {
                    SectionOld = SectionNew;
                }
                else
                {

                    SectionOld.BooleanOperation(BooleanOperationType.BoolUnite, SectionNew);

                }
            }
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction Trans = db.TransactionManager.StartTransaction())
            {
                DotNetARX.Tools.AddToModelSpace(db, SectionOld);
                Trans.Commit();
            }
            SectionOld.Dispose();
            SectionNew.Dispose();
            SecRegList.Clear();


            return true;
        }

        /// <summary>
        /// Walks the same SectionLine/loop/point structure as the single-section path, but keeps
        /// the closed polylines instead of making regions. Returns one list per SectionLine, with
        /// its loops in file order. A null node yields null.
        /// </summary>
        List<ADBLINE> CreateSectionCurs(XmlNode Node, Editor ed)
        {
            if (Node == null)
            {
                ed.WriteMessage("截面为空");
                return null;
            }
            Double Bulge = 0.0;
            Int32 i = 0;
            List<ADBLINE> SecLineList = new List<ADBLINE>();
            foreach (XmlNode SectionLine in Node.ChildNodes)
            {
                ADBLINE SecLine = new ADBLINE();
                foreach (XmlNode Section in SectionLine.ChildNodes)
                {
                    // Restarts the vertex index so that each loop's polyline starts at index 0.
                    i = 0;
                    Polyline pl = new Polyline();
                    foreach (XmlNode pt in Section.ChildNodes)
                    {
                        Point2d pt2 = new Point2d(Convert.ToDouble(pt.Attributes["X"].Value), Convert.ToDouble(pt.Attributes["Y"].Value));
                        Bulge = Convert.ToDouble(pt.Attributes["B"].Value);
                        pl.AddVertexAt(i, pt2, Bulge, 0, 0);
                        i++;
                    }
                    pl.Closed = true;
                    SecLine.Add(pl);
                }
                SecLineList.Add(SecLine);
            }
            return SecLineList;
        }

        /// <summary>
        /// Expects exactly two child nodes, the start section and the end section. Parts are paired
        /// by index i and loops by index j, and each pair is lofted. In each part, the first loop's
        /// loft is the body and later lofts are subtracted as holes, and the parts are united.
        /// ProjectionPlane and YAngle are read only for type 2, when SecOfZ is false.
        /// </summary>
        private bool AddElementOfDoubleSec(XmlNode Node, Editor ed, Boolean SecOfZ)
        {
            // ChildNodes counts every child node, so the element must have exactly two children.
            if (Node.ChildNodes.Count != 2)
            {
                ed.WriteMessage("AddElementOfDoubleSec:" + Node.Attributes["Name"].Value + ":Section Count not is 2.\n");
                return false;
            }
            Point3d StartPoint = new Point3d(Convert.ToDouble(Node.Attributes["StartPointX"].Value), Convert.ToDouble(Node.Attributes["StartPointY"].Value), Convert.ToDouble(Node.Attributes["StartPointZ"].Value));
            Point3d EndPoint = new Point3d(Convert.ToDouble(Node.Attributes["EndPointX"].Value), Convert.ToDouble(Node.Attributes["EndPointY"].Value), Convert.ToDouble(Node.Attributes["EndPointZ"].Value));
            Boolean SectionIsFrontToBack = true;
            if (Node.Attributes["SecIsFrontToBack"] != null)
            {
                SectionIsFrontToBack = Convert.ToBoolean(Node.Attributes["SecIsFrontToBack"].Value);
            }
            Int32 ProjectionPlane = 0;
            Double YAngle = 0.0;

            if (!SecOfZ)
            {
                ProjectionPlane = Convert.ToInt32(Node.Attributes["ProjectionPlane"].Value);
                YAngle = Convert.ToDouble(Node.Attributes["YAngle"].Value);
            }
            // Child 0 is placed at the start point by MatrixTrans1 and child 1 at the end point by
            // MatrixTrans2.
            List<ADBLINE> SectionLine1 = CreateSectionCurs(Node.ChildNodes[0], ed);
            List<ADBLINE> SectionLine2 = CreateSectionCurs(Node.ChildNodes[1], ed);
            if (SectionLine1.Count != SectionLine2.Count)
            {
                ed.WriteMessage("AddElementOfDoubleSec:" + Node.Attributes["Name"].Value + ":Section Part Count  Is not Equle.\n");
                return false;
            }
            Matrix3d MatrixTrans1;
            Matrix3d MatrixTrans2;
            if (SecOfZ)
            {
                MatrixTrans1 = GetTranslateMatrixForSecOfZ(StartPoint, EndPoint, true, SectionIsFrontToBack);
                MatrixTrans2 = GetTranslateMatrixForSecOfZ(StartPoint, EndPoint, false, SectionIsFrontToBack);
            }
            else
            {
                MatrixTrans1 = GetTranslateMatrix(StartPoint, EndPoint, ProjectionPlane, YAngle, true, SectionIsFrontToBack);
                MatrixTrans2 = GetTranslateMatrix(StartPoint, EndPoint, ProjectionPlane, YAngle, false, SectionIsFrontToBack);
            }
            Solid3d finalSolid = null;
            for (Int32 i = 0; i < SectionLine1.Count; i++)
            {
                Solid3d resultSolid = null;
                // Loops are matched by position, so both sections of a part must have the same
                // number of loops.
                if (SectionLine1[i].Count != SectionLine2[i].Count)
                {
                    ed.WriteMessage("AddElementOfDoubleSec:" + Node.Attributes["Name"].Value + ":Section Part " + i.ToString() + " PloyLine Count  Is not Equle.\n");
                    return false;
                }
                for (Int32 j = 0; j < SectionLine1[i].Count; j++)
                {
                    Entity en1 = SectionLine1[i][j];
                    // Transforms the polylines in place, moving them from local section
                    // coordinates onto their 3D placement.
                    en1.TransformBy(MatrixTrans1);
                    Entity en2 = SectionLine2[i][j];
                    en2.TransformBy(MatrixTrans2);
                    Entity[] sections = new Entity[2] { en1, en2 };
                    Solid3d subSolid = new Solid3d();
                    try
                    {
                        // Lofts between just the two placed sections, with no guide curves, no
                        // path curve and default loft options.
                        subSolid.CreateLoftedSolid(sections, new Entity[0], null, new LoftOptions());
                    }
                    catch (EXC e)
                    {
                        ed.WriteMessage("AddElementOfDoubleSec:" + Node.Attributes["Name"].Value + ": Part " + i.ToString() + " PloyLine " + j.ToString() + " Loft Failed." + e.Message + "\n");
                        return false;
                    }
                    if (j == 0)
                    {
                        resultSolid = subSolid;
                    }
                    else
                    {
                        resultSolid.BooleanOperation(BooleanOperationType.BoolSubtract, subSolid);
                    }
                }
                // The first part starts the final solid, and each later part is united into it.
                if (i == 0)
                    finalSolid = resultSolid;
                else
                    finalSolid.BooleanOperation(BooleanOperationType.BoolUnite, resultSolid);
            }
            // Stays null when the sections had no SectionLine children, because the part loop
            // never ran.
            if (finalSolid == null)

            {
                ed.WriteMessage("AddElementOfDoubleSec:" + Node.Attributes["Name"].Value + ":  Loft Failed.\n");
                return false;
            }
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction Trans = db.TransactionManager.StartTransaction())
            {
                DotNetARX.Tools.AddToModelSpace(db, finalSolid);
                Trans.Commit();
            }
            finalSolid.Dispose();
            SectionLine1.Clear();
            SectionLine2.Clear();
            return true;
        }

      
        /// <summary>
        /// Used for type 3. The section's local Y maps to world Z, so the section stands upright.
        /// Its normal follows only the horizontal part of the start-to-end direction, and X is a
        /// quarter turn of that normal about vertical. Example: start (0,0,0) and end (10,0,5) give
        /// normal (1,0,0) and Y (0,0,1). With SecIsFrontToBack true, X is (0,-1,0); with it false,
        /// X is (0,1,0).
        /// </summary>
        Matrix3d GetTranslateMatrixForSecOfZ(Point3d startPoint, Point3d endPoint, Boolean startPointIsOrigin, Boolean SecIsFrontToBack)
        {
            Vector3d deltaV = endPoint - startPoint;
            Vector3d XAxis = Vector3d.XAxis;
            Vector3d YAxis = Vector3d.ZAxis;
            Vector3d zAxis = new Vector3d(deltaV.X, deltaV.Y, 0);
            Double delta = 0.0000001;
            // A segment with no horizontal extent (tolerance 1e-7) has no horizontal direction.
            // The normal becomes ±Z by the sign of the rise, Y becomes world Y, and X is a quarter
            // turn of Y about the normal.
            if ((Math.Abs(deltaV.X) < delta) && (Math.Abs(deltaV.Y) < delta))
            {
                if (deltaV.Z >= 0)
                {
                    zAxis = Vector3d.ZAxis;
                }
                else
                {
                    zAxis = -Vector3d.ZAxis;
                }
                YAxis = Vector3d.YAxis;
                if (SecIsFrontToBack)
                {
                    XAxis = YAxis.RotateBy(-Math.PI / 2.0, zAxis);
                }
                else
                {
                    XAxis = YAxis.RotateBy(Math.PI / 2.0, zAxis);
                }

            }
            else
            {
                if (SecIsFrontToBack)
                {
                    XAxis = zAxis.RotateBy(-Math.PI / 2.0, YAxis);
                }
                else
                {
                    XAxis = zAxis.RotateBy(Math.PI / 2.0, YAxis);
                }
            }
            // Normalized because the normal still carries the horizontal length of the segment.
            XAxis = XAxis.GetNormal();
            YAxis = YAxis.GetNormal();
            zAxis = zAxis.GetNormal();
            // The same axes are used at either end; only the origin differs, so both loft sections
            // are parallel.
            Point3d origin = startPointIsOrigin ? startPoint : endPoint;
            // Maps the world origin and axes onto the new origin and axes, so a section point (x,
            // y) lands at origin + x·XAxis + y·YAxis.
            return Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, origin, XAxis, YAxis, zAxis);
        }

        /// <summary>
        /// Plane picks which world plane the section's Y axis is derived from: 1 uses the XY
        /// projection, 2 the YZ projection, and 3 the XZ projection. Y is turned by YAngle
        /// (radians) about the segment. X is a quarter turn of Y about the segment, with its sign
        /// set by SecIsFrontToBack. Any other Plane leaves X and Y as world X and Y, with the
        /// normal along deltaV.
        /// </summary>
        Matrix3d GetTranslateMatrix(Point3d startPoint, Point3d endPoint, Int32 Plane, Double YAngle, Boolean startPointIsOrigin, Boolean SecIsFrontToBack)
        {
            Vector3d deltaV = endPoint - startPoint;
            Vector3d XAxis = Vector3d.XAxis;
            Vector3d YAxis = Vector3d.YAxis;
            Vector3d zAxis = deltaV;
            Double delta = 0.0000001;
            if (Plane == 1)
            {
                // A segment along Z has no XY projection, so the normal becomes ±Z by the sign of
                // the rise, and Y starts from world Y.
                if ((Math.Abs(deltaV.X) < delta) && (Math.Abs(deltaV.Y) < delta))
                {
                    if (deltaV.Z >= 0)
                    {
                        zAxis = Vector3d.ZAxis;
                    }
                    else
                    {
                        zAxis = -Vector3d.ZAxis;
                    }
                    YAxis = Vector3d.YAxis;
                    YAxis = YAxis.RotateBy(YAngle, zAxis);
                    if (SecIsFrontToBack)
                    {
                        XAxis = YAxis.RotateBy(-Math.PI / 2.0, zAxis);
                    }
                    else
                    {
                        XAxis = YAxis.RotateBy(Math.PI / 2.0, zAxis);
                    }
                }
                else
                {
                    // Rotating the XY projection by 90° gives a horizontal Y that is perpendicular
                    // to the segment. For example, deltaV (10,0,0) gives Y (0,10,0). With YAngle 0
                    // and front-to-back, X becomes (0,0,-1) and the normal becomes (1,0,0).
                    Vector2d Temp = new Vector2d(deltaV.X, deltaV.Y);
                    Temp = Temp.RotateBy(Math.PI / 2.0);
                    YAxis = new Vector3d(Temp.X, Temp.Y, 0);
                    YAxis = YAxis.RotateBy(YAngle, zAxis);
                    XAxis = YAxis;
                    if (SecIsFrontToBack)
                    {
                        XAxis = XAxis.RotateBy(-Math.PI / 2.0, deltaV);
                    }
                    else
                    {
                        XAxis = XAxis.RotateBy(Math.PI / 2.0, deltaV);
                    }

                }
            }
            else if (Plane == 2)
            {
                // A segment along X has no YZ projection, so the normal becomes ±X and Y starts
                // from world Y.
                if ((Math.Abs(deltaV.Y) < delta) && (Math.Abs(deltaV.Z) < delta))
                {
                    if (deltaV.X >= 0)
                    {
                        zAxis = Vector3d.XAxis;
                    }
                    else
                    {
                        zAxis = -Vector3d.XAxis;
                    }
                    YAxis = Vector3d.YAxis;
                    YAxis = YAxis.RotateBy(YAngle, zAxis);
                    if (SecIsFrontToBack)
                    {
                        XAxis = YAxis.RotateBy(-Math.PI / 2.0, zAxis);
                    }
                    else
                    {
                        XAxis = YAxis.RotateBy(Math.PI / 2.0, zAxis);
                    }
                }
                else
                {
                    // The YZ projection is turned 90° within that plane, so Y lies in YZ. For
                    // example, deltaV (0,0,10) gives Y (0,-10,0).
                    Vector2d Temp = new Vector2d(deltaV.Y, deltaV.Z);
                    Temp = Temp.RotateBy(Math.PI / 2.0);
                    YAxis = new Vector3d(0, Temp.X, Temp.Y);
                    YAxis = YAxis.RotateBy(YAngle, deltaV);
                    XAxis = YAxis;
                    // Here the front-to-back case turns by +90°, the opposite sign from Plane 1.
                    if (SecIsFrontToBack)
                    {
                        XAxis = XAxis.RotateBy(Math.PI / 2.0, deltaV);
                    }
                    else
                    {
                        XAxis = XAxis.RotateBy(-Math.PI / 2.0, deltaV);
                    }
                }

            }
            else if (Plane == 3)
            {
                // A segment along Y has no XZ projection, so the normal becomes ±Y and Y starts
                // from world Z.
                if ((Math.Abs(deltaV.X) < delta) && (Math.Abs(deltaV.Z) < delta))
                {
                    if (deltaV.Y >= 0)
                    {
                        zAxis = Vector3d.YAxis;
                    }
                    else
                    {
                        zAxis = -Vector3d.YAxis;
                    }
                    YAxis = Vector3d.ZAxis;
                    if (SecIsFrontToBack)
                    {
                        XAxis = YAxis.RotateBy(-Math.PI / 2.0, zAxis);
                    }
                    else
                    {
                        XAxis = YAxis.RotateBy(Math.PI / 2.0, zAxis);
                    }
                }
                else
                {
                    // The XZ projection is turned 90° within that plane, so Y lies in XZ. For
                    // example, deltaV (10,0,0) gives Y (0,0,10).
                    Vector2d Temp = new Vector2d(deltaV.X, deltaV.Z);
                    Temp = Temp.RotateBy(Math.PI / 2.0);
                    YAxis = new Vector3d(Temp.X, 0, Temp.Y);
                }
                // Applies to both Plane 3 branches, so the X computed in the axis-aligned branch
                // is replaced here.
                YAxis = YAxis.RotateBy(YAngle, deltaV);
                XAxis = YAxis;
                if (SecIsFrontToBack)
                {
                    XAxis = XAxis.RotateBy(Math.PI / 2.0, deltaV);
                }
                else
                {
                    XAxis = XAxis.RotateBy(-Math.PI / 2.0, deltaV);
                }
            }
            // Normalized because Y and the normal can carry the segment's length, for example
            // (0,10,0) above.
            XAxis = XAxis.GetNormal();
            YAxis = YAxis.GetNormal();
            zAxis = zAxis.GetNormal();
            // As in the upright variant, only the origin changes between the start and end
            // placements.
            Point3d origin = startPointIsOrigin ? startPoint : endPoint;
            return Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, origin, XAxis, YAxis, zAxis);
        }
    }
}
