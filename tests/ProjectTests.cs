/*
 * Tests reading and writing multi-design (.mds) and single-design (.cdp) projects: simple mapping
 * by a column value, age mapping by birthday, the birthday range bounds, older mapping files,
 * front-panel controls and image names, refused formats, controls and serialized types, and
 * connection overrides. Files are created through TestBase's Dir, NewProject and WriteCdp; the
 * expected connection strings show each .cdp's connection string as "cs-" plus its file name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Common;
using TELLENOR;
using Xunit;

namespace TELLENOR.Tests
{
    public class ProjectTests : TestBase
    {
        /// <summary>
        /// A multi-design project mapping A.cdp and B.cdp by the Type column, A the default
        /// </summary>
        MultiDesignProject NewSimpleMapped(out string a, out string b)
        {
            // Project names are the file names without extension, so these become A and B.
            a = WriteCdp(Path.Combine(Dir, "A.cdp"));
            b = WriteCdp(Path.Combine(Dir, "B.cdp"));
            var mds = new MultiDesignProject();
            mds.AddProject(a);
            mds.AddProject(b);
            mds.SetSimpleMapping("Type");
            mds.AddSimpleMappedProject(a, "Staff");
            mds.AddSimpleMappedProject(b, "Guest");
            // Records whose Type matches no mapped value fall back to A.
            mds.DefaultProject = "A";
            return mds;
        }

        static Dictionary<string, object> Row(string column, object value)
        {
            return new Dictionary<string, object> { { column, value } };
        }

        [Fact]
        public void SimpleMappedProjectIsSavedOpenedAndMapsRecords()
        {
            string a, b;
            string file = NewProject(".mds");
            NewSimpleMapped(out a, out b).SaveAs(file);

            var mds = new MultiDesignProject();
            mds.Open(file);

            // Names come back in the order the projects were added.
            Assert.Equal(new[] { "A", "B" }, mds.ProjectsNames);
            Assert.Equal("B", mds.FindMappedProject(Row("Type", "Guest")));
            // Visitor is unmapped, so the default A is returned.
            Assert.Equal("A", mds.FindMappedProject(Row("Type", "Visitor")));
            var table = new DataTable();
            table.Columns.Add("Type");
            Assert.True(mds.IsValidDiscriminator(table.Rows.Add("Guest")));
            // Only mapped values count as valid, even though FindMappedProject falls back to the
            // default for others.
            Assert.False(mds.IsValidDiscriminator(table.Rows.Add("Visitor")));
            // The connection settings follow the primary project, here A.
            Assert.Equal("cs-A.cdp", mds.ConnectionSettings.ConnectionString);

            // The lower-case "b" finds B, so name lookup ignores case.
            mds.SetPrimaryProject(mds.GetProjectByName("b"));
            Assert.Equal("cs-B.cdp", mds.ConnectionSettings.ConnectionString);
            // Once A is removed, B stays primary, and saving and reopening keeps that while A is
            // gone from both the mapping and the project list.
            mds.RemoveProject(mds.GetProjectByName("A"));
            mds.Save();
            var saved = new MultiDesignProject();
            saved.Open(file);
            Assert.Equal(b, saved.GetPrimaryProjectPath());
            Assert.Null(saved.FindSimpleMappedProjectByName("A"));
            Assert.Throws<ArgumentException>(() => saved.GetProjectByName("A"));
            Assert.Equal("cs-B.cdp", saved.ConnectionSettings.ConnectionString);
            string other = NewProject(".mds");
            NewSimpleMapped(out a, out b).SaveAs(other);
            // Opening another file into the same instance replaces its state, so the connection
            // returns to A's.
            saved.Open(other);
            Assert.Equal("cs-A.cdp", saved.ConnectionSettings.ConnectionString);
        }

        [Fact]
        public void AgeMappedProjectMapsByBirthday()
        {
            string a, b;
            var mds = NewSimpleMapped(out a, out b);
            // Each added project already has an age entry before age mapping is switched on.
            AgeMappedProject[] ages = mds.AgeMappedProjects;
            mds.UpdateData(ages[0], 0, 17, "Junior");
            mds.UpdateData(ages[1], 18, 120, "Senior");
            mds.SetAgeMapping("Birthday", "Card");
            // In age mode, adding a simple-mapped project throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => mds.AddSimpleMappedProject(a, "x"));
            string file = NewProject(".mds");
            mds.SaveAs(file);

            var opened = new MultiDesignProject();
            opened.Open(file);

            Assert.Equal(MappingMode.Age, opened.Mode);
            // A 40-year-old falls in B's range of 18 to 120.
            Assert.Equal("B", opened.FindMappedProject(Row("Birthday", DateTime.Today.AddYears(-40))));
            // A missing birthday falls back to the default project.
            Assert.Equal("A", opened.FindMappedProject(Row("Birthday", DBNull.Value)));
            Assert.Equal("Senior", opened.FindAgeMappedProjectByName("B").CardName);

            // Switching back to simple mapping allows simple entries again.
            mds.SetSimpleMapping("Type");
            mds.AddSimpleMappedProject(b, "Guest");
            Assert.Equal("B", mds.FindMappedProject(Row("Type", "Guest")));
            var fresh = new MultiDesignProject();
            fresh.AddProject(a);
            fresh.SetAgeMapping("Birthday", "Card");
            // A project added before SetAgeMapping still gets exactly one age entry.
            Assert.Equal("A", fresh.AgeMappedProjects.Single().ProjectName);
        }

        [Fact]
        public void BirthdayRangeIncludesFromAndEndsAfterTo()
        {
            // The range holds people who have turned From but not yet To + 1.
            var project = new AgeMappedProject { From = 18, To = 20 };
            DateTime today = DateTime.Now;

            // Turned 18 an hour ago: in range.
            Assert.True(MultiDesignProject.BirthdayInRange(project, today.AddYears(-18).AddHours(-1)));
            // Turns 18 in an hour: out of range.
            Assert.False(MultiDesignProject.BirthdayInRange(project, today.AddYears(-18).AddHours(1)));
            // Turns 21 only in two hours, so still 20: in range.
            Assert.True(MultiDesignProject.BirthdayInRange(project, today.AddYears(-21).AddHours(2)));
            // Turning 21 right now already ends the range.
            Assert.False(MultiDesignProject.BirthdayInRange(project, today.AddYears(-21)));
        }

        [Fact]
        public void VersionZeroFileTakesItsProjectsFromTheSimpleMapping()
        {
            string file = NewProject(".mds");
            // The file has no project list, so its projects come only from the PROJECT entries of
            // the mapping.
            File.WriteAllText(file, "<MAPPING><Mode>Simple</Mode><COLUMN_MAPPING>Type</COLUMN_MAPPING>"
                + "<PROJECT><FILE_PATH>C:\\Cards\\Staff.cdp</FILE_PATH><PROJECT_NAME>Staff</PROJECT_NAME><COLUMN_VALUE>S</COLUMN_VALUE></PROJECT></MAPPING>");

            var mds = new MultiDesignProject();
            mds.Open(file);

            Assert.Equal("C:\\Cards\\Staff.cdp", mds.PrimaryProject.FilePath);
            Assert.Equal("Staff", mds.FindMappedProject(Row("Type", "S")));
            // With no default project, an unmapped value gives null rather than a fallback.
            Assert.Null(mds.FindMappedProject(Row("Type", "X")));
        }

        [Fact]
        public void CdpIsReadWithItsFrontPanelAndImageMetadata()
        {
            string file = WriteCdp(NewProject(".cdp", "Staff"));

            Project project = new ProjectReader().Read(file, true, false);

            Card card = project.GetCard(0);
            // FindCard ignores case.
            Assert.Same(card, project.FindCard(project.Name.ToUpper()));
            Assert.False(project.HasCard("Other"));
            // A single .cdp names its own card for any record.
            Assert.Equal(project.Name, project.GetCardName(Row("Type", "any")));
            Assert.Equal("images", project.ImagesDirPath);
            CardControl[] controls = card.FrontPanel.Controls.ToArray();
            // Controls come back in file order, the card panel first.
            Assert.Equal(new[] { CardControlType.CardPanel, CardControlType.Label }, controls.Select(c => c.Type).ToArray());
            Assert.Equal(new SizeF(243, 153), controls[0].Size);
            Assert.Equal(new SizeF(100.5f, 20), controls[1].Size);
            Assert.Equal(new PointF(12, 10), controls[1].Location);
            Assert.Same(controls[1], card.FrontPanel.GetControl(CardControlType.Label));
            // The image name is the ID field's value plus .jpg, so 42 gives 42.jpg.
            Assert.Equal("42.jpg", project.GetImageNameToSave(Row("ID", 42)));
        }

        [Fact]
        public void ImageNameNeedsAFilledField()
        {
            Project project = new ProjectReader().Read(WriteCdp(NewProject(".cdp")), false, false);

            Assert.Throws<Exception>(() => project.GetImageNameToSave(Row("Name", "x")));
            // Both a missing field and an empty value throw.
            Assert.Throws<Exception>(() => project.GetImageNameToSave(Row("ID", "")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MdsIsReadWithACardPerMappedProject(bool ignoreCardsFullPath)
        {
            string a, b;
            var mds = NewSimpleMapped(out a, out b);
            mds.UpdateData(mds.AgeMappedProjects[0], 0, 17, "Junior");
            mds.UpdateData(mds.AgeMappedProjects[1], 18, 120, "Senior");
            mds.SetAgeMapping("Birthday", "Card");
            if (ignoreCardsFullPath)
            {
                // When set, B's stored path points into a folder that does not exist; reading
                // still has to find B's card.
                mds.Xml.Projects[1].FilePath = Path.Combine(Dir, "missing", "B.cdp");
            }
            string file = NewProject(".mds");
            mds.SaveAs(file);

            Project project = new ProjectReader().Read(file, true, ignoreCardsFullPath);

            Assert.True(project.HasCard("b"));
            // B carries the same two controls as any .cdp written by WriteCdp.
            Assert.Equal(2, project.FindCard("B").FrontPanel.Controls.Count());
            // Age 50 falls in B's range, 18 to 120.
            Assert.Equal("B", project.FindCardNameByBirthday(DateTime.Today.AddYears(-50)));
            // Age 10 falls in A's range, 0 to 17, and card names are project names.
            Assert.Equal("A", project.GetCardName(Row("Birthday", DateTime.Today.AddYears(-10))));
        }

        [Fact]
        public void ReaderRefusesUnknownExtensionsAndControls()
        {
            var reader = new ProjectReader();

            Exception format = Assert.Throws<Exception>(() => reader.Read(NewProject(".prj"), true, false));
            Exception control = Assert.Throws<Exception>(() => reader.Read(WriteCdp(NewProject(".cdp"), "DesignerControls.Barcode"), true, false));
            Assert.StartsWith("Unsupported project format", format.Message);
            Assert.Equal("Unknown control type: DesignerControls.Barcode", control.Message);
            // A Version is an mscorlib class that is neither a value type nor an allowed
            // collection, so ProjectFileBinder refuses it with SerializationException.
            Assert.Throws<SerializationException>(() => reader.Read(WriteCdp(NewProject(".cdp"), tag: new Version(1, 0)), true, false));
            string metadata = NewProject(".cdp");
            // The same binder check applies to the serialized data-source metadata.
            File.WriteAllText(metadata, "<Project><Settings><DataSourceProperties>" + Base64(new Version(1, 0)) + "</DataSourceProperties></Settings></Project>");
            Assert.Throws<SerializationException>(() => new ProjectReader().Read(metadata, true, false));
        }

        [Fact]
        public void OverrideBesideTheProjectReplacesItsConnectionSettings()
        {
            string project = NewProject(".cdp", "Staff");
            // Without a <name>.override.xml beside the project, null is returned.
            Assert.Null(ProjectXml.TryLoadProjectOverrides(project));
            File.WriteAllText(Path.Combine(Dir, Path.GetFileNameWithoutExtension(project) + ".override.xml"),
                "<ProjectXml><ConnectionString>Data Source=cards.db</ConnectionString><Query>SELECT 1</Query></ProjectXml>");
            var settings = new ProjectConnectionSettings { ConnectionString = "old", ProviderName = "provider", QueryStrings = new[] { "old", "second" } };

            ProjectXml.TryLoadProjectOverrides(project).Override(settings);

            Assert.Equal("Data Source=cards.db", settings.ConnectionString);
            Assert.Equal("provider", settings.ProviderName);
            // Only the first query string is replaced, and ProviderName stays as it was.
            Assert.Equal(new[] { "SELECT 1", "second" }, settings.QueryStrings);
        }
    }
}
