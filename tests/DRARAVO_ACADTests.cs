using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

// The stand-in's drawing and the console are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelbeZo.Tests
{
    public class DRARAVO_ACADTests
    {
        // An outline from its points, each given as X, Y and the bulge B.
        static String Outline(params Double[] XYB)
        {
            String Points = "";
            for (Int32 i = 0; i < XYB.Length; i += 3)
            {
                // Invariant formatting writes a decimal point in values such as 0.5 whatever the
                // current culture.
                Points += FormattableString.Invariant($"<P X='{XYB[i]}' Y='{XYB[i + 1]}' B='{XYB[i + 2]}'/>");
            }
            return "<Outline>" + Points + "</Outline>";
        }

        static String Rectangle(Double X0, Double Y0, Double X1, Double Y1)
        {
            // Corners go (X0,Y0), (X1,Y0), (X1,Y1), (X0,Y1) with bulge 0, so all sides are
            // straight; Rectangle(0, -0.5, 2, 0.5) is 2 wide and 1 high.
            return Outline(X0, Y0, 0, X1, Y0, 0, X1, Y1, 0, X0, Y1, 0);
        }

        // A section from its parts, each part its outlines.
        static String Section(params String[] Parts)
        {
            return "<Section>" + String.Concat(Parts.Select(Part => "<Part>" + Part + "</Part>")) + "</Section>";
        }

        // Ends holds the start and end points: "x y z x y z".
        static String Element(String Name, String Type, String Ends, String Attributes, params String[] Sections)
        {
            String[] E = Ends.Split(' ');
            // Attributes is pasted into the start tag as it stands, and Ends needs six
            // space-separated values or indexing E fails.
            return $"<Element Name='{Name}' ElementType='{Type}' StartPointX='{E[0]}' StartPointY='{E[1]}' StartPointZ='{E[2]}' EndPointX='{E[3]}' EndPointY='{E[4]}' EndPointZ='{E[5]}' {Attributes}>" + String.Concat(Sections) + "</Element>";
        }

        static String Beam(String Name = "Beam", String Outlines = "")
        {
            // Its listed box is (0,-0.5,-2) - (10,0.5,0): 10 along X, with the section's width of
            // 2 going toward negative Z.
            return Element(Name, "1", "0 0 0 10 0 0", "ProjectionPlane='1' YAngle='0'", Section(Rectangle(0, -0.5, 2, 0.5) + Outlines));
        }

        static String Write(String Content)
        {
            String Folder = Path.Combine(Path.GetTempPath(), "DRARAVO_ACAD tests");
            Directory.CreateDirectory(Folder);
            // A new GUID name keeps each test's file apart from files left by earlier runs.
            String FileName = Path.Combine(Folder, Guid.NewGuid() + ".xml");
            File.WriteAllText(FileName, Content);
            return FileName;
        }

        // Runs on an empty drawing, and gives what was written followed by the drawing's listing.
        static String Run(Action Command)
        {
            Document Doc = Application.DocumentManager.MdiActiveDocument;
            // Clearing model space and setting a default view (direction Z, target at the origin)
            // leaves only this command's results in the listing.
            Doc.Database.ModelSpace.Clear();
            Doc.Editor.SetCurrentView(new ViewTableRecord());
            StringWriter Output = new StringWriter();
            Console.SetOut(Output);
            Command();
            return Output + Program.ListDrawing();
        }

        static String Exceute(String Nodes, String Root = "<DRARAVO_ACAD>")
        {
            String FileName = Write(Root + Nodes + "</DRARAVO_ACAD>");
            // Assert.True inside the action makes a false result from Exceute fail the test.
            return Run(() => Assert.True(new DRARAVO_ACAD().Exceute(FileName)));
        }

        [Fact]
        public void CommandReadsFileNameWithSpaces()
        {
            Console.SetIn(new StringReader(Write("<DRARAVO_ACAD>" + Beam() + "</DRARAVO_ACAD>") + "\n"));
            String Output = Run(() => new DRARAVO_ACAD().DRARAVO_Exceute());
            Assert.EndsWith("Element-Beam 执行成功.\nSolid3d (0,-0.5,-2) - (10,0.5,0)\nView (0,0,1) (5,0,-1)\n", Output);
        }

        [Fact]
        public void ViewSetsDirectionAndZoomsToExtents()
        {
            String Output = Exceute(Beam() + "<View Name='Iso' Action='ZoomExtents'><Direction X='1' Y='-1' Z='1'/></View>", "<DRARAVO_ACAD UpdateScreen='false'>");
            // The direction (1,-1,1) is kept as given, and the target is the box centre: halfway
            // from (0,-0.5,-2) to (10,0.5,0) is (5,0,-1).
            Assert.EndsWith("View-Iso 执行成功.\nSolid3d (0,-0.5,-2) - (10,0.5,0)\nView (1,-1,1) (5,0,-1)\n", Output);
        }

        [Fact]
        public void ExtrudesPartsWithHoles()
        {
            // The inner rectangle is a hole in the first part; the second part, (0,0.5)-(1,1),
            // raises the box's top Y from 0.5 to 1 and the target's Y to 0.25.
            String Output = Exceute(Element("Beam", "1", "0 0 0 10 0 0", "ProjectionPlane='1' YAngle='0'", Section(Rectangle(0, -0.5, 2, 0.5) + Rectangle(0.5, -0.25, 1.5, 0.25), Rectangle(0, 0.5, 1, 1))));
            Assert.EndsWith("Element-Beam 执行成功.\nSolid3d (0,-0.5,-2) - (10,1,0)\nView (0,0,1) (5,0.25,-1)\n", Output);
        }

        [Fact]
        public void LoftsPartsWithHolesFromStartToEndSection()
        {
            String Start = Section(Rectangle(0, 0, 2, 2) + Rectangle(0.5, 0.5, 1.5, 1.5), Rectangle(0, 2, 1, 3));
            String End = Section(Rectangle(0, 0, 1, 1) + Rectangle(0.25, 0.25, 0.75, 0.75), Rectangle(0, 1, 1, 1.5));
            String Output = Exceute(Element("Taper", "2", "0 5 0 10 5 0", "ProjectionPlane='3' YAngle='0'", Start, End));
            // On plane 3 the section's Y goes up Z and its X toward negative Y from the line at Y
            // 5: the start section, 2 wide and 3 high, gives Y 3 to 5 and Z 0 to 3.
            Assert.EndsWith("Element-Taper 执行成功.\nSolid3d (0,3,0) - (10,5,3)\nView (0,0,1) (5,4,1.5)\n", Output);
        }

        [Fact]
        public void LoftsUprightSectionsOnSlopedMember()
        {
            // Two points with bulge 1 each turn half a circle, so the outline is a circle of
            // radius 0.5 round the section origin.
            String Circle = Section(Outline(-0.5, 0, 1, 0.5, 0, 1));
            String Output = Exceute(Element("Bar", "3", "0 -5 0 10 -5 5", "", Circle, Circle));
            // Each end's circle lies in a plane of constant X, so Z runs from 0.5 below the
            // start's 0 to 0.5 above the end's 5.
            Assert.EndsWith("Element-Bar 执行成功.\nSolid3d (0,-5.5,-0.5) - (10,-4.5,5.5)\nView (0,0,1) (5,-5,2.5)\n", Output);
        }

        [Theory]
        [InlineData(null, "不存在")]
        [InlineData("<DRARAVO_ACAD>", "格式不正确")]
        [InlineData("<Other/>", "文件为空")]
        public void RefusesFile(String Content, String Message)
        {
            // With null no file is written, so the name points at nothing; the other rows are
            // unclosed XML and a document with another root.
            String FileName = Content == null ? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml") : Write(Content);
            Assert.Contains(Message, Run(() => Assert.False(new DRARAVO_ACAD().Exceute(FileName))));
        }

        [Fact]
        public void ReportsEachNodeAndGoesOnAfterAnError()
        {
            // A misspelt node name and a non-numeric ElementType each get their own line, and the
            // beam after them is still built.
            String Output = Exceute(Beam() + "<Elemnt Name='Typo'/><Element Name='Bad' ElementType='x'/>" + Beam("Next"));
            Assert.Contains("Element-Beam 执行成功.\n命令：Elemnt-Typo 执行失败.\n命令：Element-Bad发生错误", Output);
            Assert.Contains("Element-Next 执行成功", Output);
        }

        [Fact]
        public void UpdateScreenFalseLeavesTheView()
        {
            // With UpdateScreen false and no View node, the view keeps the direction and target
            // that Run set.
            Assert.EndsWith("Solid3d (0,-0.5,-2) - (10,0.5,0)\nView (0,0,1) (0,0,0)\n", Exceute(Beam(), "<DRARAVO_ACAD UpdateScreen='false'>"));
        }

        [Fact]
        public void SkipsAnOutlineThatGivesNoRegion()
        {
            // Two points with zero bulge make an open line with no area, so no region comes of it,
            // and the rectangle alone still gives the solid.
            String Output = Exceute(Beam("Beam", Outline(0.5, 0, 0, 1.5, 0, 0)));
            Assert.Contains("轮廓线生成面域失败.\n命令：Element-Beam 执行成功.\nSolid3d (0,-0.5,-2) - (10,0.5,0)\n", Output);
        }

        [Theory]
        [InlineData("2", "0 0 0 10 0 0", 1, "Section Count not is 2")]
        [InlineData("1", "0 0 0 0 0 0", 1, "拉伸实体失败")]
        [InlineData("2", "0 0 0 0 0 0", 2, "Loft Failed")]
        public void RefusesMember(String Type, String Ends, Int32 SectionCount, String Message)
        {
            // Rows: a type 2 member with one section; a type 1 member whose ends coincide, giving
            // an extrusion height of 0; a type 2 member with coinciding ends, whose two sections
            // lie in one plane.
            String[] Sections = Enumerable.Repeat(Section(Rectangle(0, 0, 2, 1)), SectionCount).ToArray();
            String Output = Exceute(Element("E", Type, Ends, "ProjectionPlane='1' YAngle='0'", Sections));
            Assert.Contains(Message, Output);
            // The failure line followed directly by the view line shows that no entity was added.
            Assert.Contains("Element-E 执行失败.\nView", Output);
        }

        [Theory]
        [InlineData("1", "0 0 0 10 0 0", "ProjectionPlane='1' YAngle='0'", "(0,0,-2) - (10,1,0)")]
        [InlineData("1", "0 0 0 10 0 0", "ProjectionPlane='1' YAngle='0' SecIsFrontToBack='false'", "(0,0,0) - (10,1,2)")]
        [InlineData("1", "0 0 0 0 0 10", "ProjectionPlane='1' YAngle='0'", "(0,0,0) - (2,1,10)")]
        [InlineData("1", "0 0 0 0 10 0", "ProjectionPlane='2' YAngle='0'", "(0,0,0) - (2,10,1)")]
        [InlineData("1", "0 0 0 10 0 0", "ProjectionPlane='2' YAngle='0'", "(0,0,-2) - (10,1,0)")]
        [InlineData("1", "0 0 0 0 10 0", "ProjectionPlane='3' YAngle='0'", "(0,0,0) - (2,10,1)")]
        [InlineData("1", "0 0 0 0 10 0", "ProjectionPlane='3' YAngle='1.5707963267948966'", "(0,0,-2) - (1,10,0)")]
        [InlineData("3", "0 0 0 0 0 -10", "", "(-2,0,-10) - (0,1,0)")]
        public void PlacesSectionOnMemberFrame(String Type, String Ends, String Attributes, String Box)
        {
            // Two copies are passed so the type 3 row gets a start and an end section. A YAngle of
            // π/2 on plane 3 turns the section, so its height of 1 runs along X and its width of 2
            // toward negative Z.
            String Sections = Section(Rectangle(0, 0, 2, 1));
            Assert.Contains("Solid3d " + Box + "\n", Exceute(Element("E", Type, Ends, Attributes, Sections, Sections)));
        }
    }
}
