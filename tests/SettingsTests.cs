/*
 * Exercises ProjectSettings against settings files kept in each test's own folder, opened by kind:
 * designer, production, server mode, or multi-project parent and child. Production values fall
 * back to the designer's, then to the shared GlobalConfiguration, then to a built-in default,
 * while Save, HasChanges and Reset track and drop what was changed. GlobalConfiguration is one
 * instance shared by every test, and some of its values fall back to registry keys, the security
 * ones stored encrypted. Tests run one at a time, because they share that instance and those keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Common;
using TELLENOR;
using Xunit;

namespace TELLENOR.Tests
{
    public class SettingsTests : TestBase
    {
        [Fact]
        public void ProductionFallsBackToDesignerThenGlobalThenDefault()
        {
            // Only a path is made and no project file is written, so every settings kind starts
            // from its defaults.
            string project = NewProject(".cdp");
            // The global instance is shared, so this value stays set for later tests in the run.
            GlobalConfiguration.Instance.Settings.DefaultPrinter.Set("global printer");
            var designer = ProjectSettings.Open(project, ProjectSettingsTypes.Designer);
            // Set only on the designer and saved, so production can get 30 only from the
            // designer's saved file.
            designer.SpoolEmptyTimeout.Set(30);
            designer.Save();

            var production = ProjectSettings.Open(project, ProjectSettingsTypes.Production);

            // The printer is set only globally, the timeout only in the designer and the
            // orientation nowhere, so the three asserts cover each level of the fallback in turn.
            Assert.Equal("global printer", production.DefaultPrinter.Get());
            Assert.Equal(30, production.SpoolEmptyTimeout.Get());
            Assert.Equal("Horizontal", production.PreviewWindowOrientation.Get());
            // A value set on production itself wins over every fallback.
            production.DefaultPrinter.Set("production printer");
            Assert.Equal("production printer", production.DefaultPrinter.Get());
        }

        [Fact]
        public void ProductionSettingsAreSavedWithImportSettingsAndReset()
        {
            string project = NewProject(".cdp");
            var settings = ProjectSettings.Open(project, ProjectSettingsTypes.Production);
            Assert.False(settings.HasChanges());
            // Any Set marks the settings as changed, and Save clears the mark again.
            settings.PreviewWindowZoom.Set(2.5);
            Assert.True(settings.HasChanges());
            var mapping = new SchemaMapping();
            mapping.Add("Name", 0, "[FirstName]", typeof(string), true, false, false);
            // The mapping is stored in its XML form inside the import settings, so it must survive
            // a save and reopen together with the separator options.
            settings.ImportSettingsXml.Mapping = mapping.ToXML();
            settings.ImportSettingsXml.SeparatorOptions.SeparatedByTab = true;
            settings.Save();
            Assert.False(settings.HasChanges());

            var reopened = ProjectSettings.Open(project, ProjectSettingsTypes.Production);
            Assert.Equal(2.5, reopened.PreviewWindowZoom.Get());
            Assert.True(reopened.ImportSettingsXml.SeparatorOptions.SeparatedByTab);
            Assert.Equal("[FirstName]", reopened.ImportSettingsXml.Mapping.Entries[0].TargetColumn);

            // Reset(false) brings values back to their defaults, and the test expects the
            // production settings file to be gone afterwards.
            reopened.Reset(false);
            Assert.Equal(1, reopened.PreviewWindowZoom.Get());
            Assert.False(File.Exists(ProjectSettings.GetProductionSettingsFilePath(project)));
        }

        [Fact]
        public void NewDesignerSavedAsIsOpenedWithItsColumnsOrder()
        {
            string project = NewProject(".cdp");
            // A designer made by NewDesigner has no file until SaveAs writes it to the path Open
            // reads designer settings from.
            var designer = ProjectSettings.NewDesigner();
            designer.ColumnsOrder.Set(new[] { "ID", "Name" });
            designer.SaveAs(ProjectSettings.GetDesingerSettingsFilePath(project));

            var reopened = ProjectSettings.Open(project, ProjectSettingsTypes.Designer);

            // GetColumnIndex gives the position in ColumnsOrder, compares names case-sensitively
            // and returns -1 for an unknown name.
            Assert.Equal(1, reopened.GetColumnIndex("Name"));
            Assert.Equal(-1, reopened.GetColumnIndex("name"));
        }

        [Fact]
        public void ServerModeAndChildOpenTheirOwnFiles()
        {
            string project = NewProject(".cdp");
            // Server mode and user production settings are saved separately; the child is expected
            // to show the user's printer and to have no Parent.
            var server = ProjectSettings.Open(project, ProjectSettingsTypes.Production_ServerMode);
            server.DefaultPrinter.Set("server printer");
            server.Save();
            var production = ProjectSettings.Open(project, ProjectSettingsTypes.Production);
            production.DefaultPrinter.Set("user printer");
            production.Save();

            var child = ProjectSettings.Open(project, ProjectSettingsTypes.Production_MultiProject_Child);

            Assert.True(File.Exists(Path.Combine(Dir, "Project.xml")));
            Assert.Null(child.Parent);
            Assert.Equal("user printer", child.DefaultPrinter.Get());
            // Open refuses the Global kind; global settings are read with OpenGlobal instead.
            Assert.Throws<Exception>(() => ProjectSettings.Open(project, ProjectSettingsTypes.Global));
        }

        [Fact]
        public void DirectoriesFallBackToTheProgramFolderWhenMissing()
        {
            var settings = ProjectSettings.Open(NewProject(".cdp"), ProjectSettingsTypes.Designer);
            // The images folder exists and is returned unchanged; the import folder is missing, so
            // the program's base folder, without its trailing separator, is returned instead.
            settings.ImagesDirectory.Set(Dir);
            settings.ImportDirectory.Set(Path.Combine(Dir, "missing"));

            Assert.Equal(Dir, ProjectSettings.GetImagesDirectory(settings));
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), ProjectSettings.GetImportDirectory(settings));
        }

        [Fact]
        public void PropertyTakesFromNonEmptyParentOrKeepsNullWhenAllowed()
        {
            string project = NewProject(".cdp");
            var production = ProjectSettings.Open(project, ProjectSettingsTypes.Production);
            var designer = production.Parent;
            // With nothing set in the designer, production keeps its own false; once the designer
            // holds true, production returns true, so a non-empty designer value wins here.
            production.AllowChangeColumnOrder.Set(false);
            Assert.False(production.AllowChangeColumnOrder.Get());
            designer.AllowChangeColumnOrder.Set(true);
            Assert.True(production.AllowChangeColumnOrder.Get());

            designer.DefaultPrinter.Set("designer printer");
            // With the last argument true, the test expects Get to return null rather than the
            // designer's printer, while the stock DefaultPrinter property still falls back to it.
            var nullable = new ProjectProperty<string>(production, "DefaultPrinter", "default", null, null, true);
            Assert.Null(nullable.Get());
            Assert.Equal("designer printer", production.DefaultPrinter.Get());
        }

        [Fact]
        public void CloneLeavesTheSourceImportSettingsAndProjectsUntouched()
        {
            var source = new ProjectSettingsXml();
            source.Projects.Add(new ProjectSettingsXml { Name = "A" });

            // The clone's import settings, child names and Projects list must all be separate from
            // the source's; FirstLineIsHeader starts as true.
            var clone = source.Clone();
            clone.ImportSettings.FirstLineIsHeader = false;
            clone.Projects[0].Name = "B";
            clone.Projects.Add(new ProjectSettingsXml());

            Assert.True(source.ImportSettings.FirstLineIsHeader);
            Assert.Equal("A", Assert.Single(source.Projects).Name);
        }

        [Fact]
        public void GlobalConfigurationIsSavedAndFallsBackToTheRegistry()
        {
            var config = GlobalConfiguration.Instance;
            Assert.Same(config, GlobalConfiguration.Instance);
            config.WorkspaceDirectory.Set(Dir);
            // LogonWays and AutoOpenLastProject are read back from the instance itself, while the
            // workspace folder is checked in what OpenGlobal reads from the saved file.
            config.LogonWays = LogonWays.SmartCard;
            config.AutoOpenLastProject = false;
            GlobalConfiguration.Save();

            var saved = ProjectSettings.OpenGlobal();
            Assert.Equal(Dir, saved.WorkspaceDirectory.Get());
            Assert.Equal(LogonWays.SmartCard, config.LogonWays);
            Assert.False(config.AutoOpenLastProject);

            // With the stored value cleared, AutoOpenLastProject comes from the StartupSettings
            // registry value, and is false when that key is absent; the key is deleted again for
            // the tests after this one.
            config.Settings.AutoOpenLastProject.Set(null);
            DeleteRegistryKey("StartupSettings");
            Assert.False(config.AutoOpenLastProject);
            RegistrySettingsProvider.SaveKeyValue("StartupSettings", "ProductionOpenLastProject", "True", RegistrySettingsProvider.SettingsLevel.MachineOrUser);
            Assert.True(config.AutoOpenLastProject);
            DeleteRegistryKey("StartupSettings");
        }

        [Fact]
        public void LogonWayIsStoredElseTheRegistrysElseApplication()
        {
            var config = GlobalConfiguration.Instance;
            config.Settings.LoginMode.Set(null);
            DeleteRegistryKey(SecurityConfiguration.SECURITY_SETTINGS_KEY);
            // With no stored login mode and no registry value, LogonWays is Application.
            Assert.Equal(LogonWays.Application, config.LogonWays);
            // The value is written the way the test expects SecurityConfiguration to read it: the
            // enum name as UTF-16 bytes, encrypted with TripleDES under the MD5 hash of
            // DECRYPT_KEY.
            byte[] key = new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(Encoding.Unicode.GetBytes(SecurityConfiguration.DECRYPT_KEY));
            byte[] smartCard = new TripleDESWrapper(key).Encrypt(Encoding.Unicode.GetBytes(LogonWays.SmartCard.ToString()));
            RegistrySettingsProvider.SaveKeyValue(SecurityConfiguration.SECURITY_SETTINGS_KEY, SecurityConfiguration.LOGON_WAY_KEY, smartCard, RegistrySettingsProvider.SettingsLevel.MachineOrUser);

            Assert.Equal(LogonWays.SmartCard, config.LogonWays);
            // Setting LogonWays stores it in the settings, which then take precedence over the
            // registry's SmartCard.
            config.LogonWays = LogonWays.Application;
            Assert.Equal(LogonWays.Application, config.LogonWays);
            DeleteRegistryKey(SecurityConfiguration.SECURITY_SETTINGS_KEY);
        }

        [Fact]
        public void CameraAndScannerAreAllowedUnlessTheDesignerForbidsThem()
        {
            string project = NewProject(".cdp");
            var production = ProjectSettings.Open(project, ProjectSettingsTypes.Production);
            // With no designer file both are allowed; after the designer saves false, a fresh
            // production open reports false, so production cannot allow what the designer forbids.
            Assert.True(production.AllowTwain.Get());
            Assert.True(production.AllowWebCam.Get());
            var designer = ProjectSettings.Open(project, ProjectSettingsTypes.Designer);
            designer.AllowTwain.Set(false);
            designer.AllowWebCam.Set(false);
            designer.Save();

            production = ProjectSettings.Open(project, ProjectSettingsTypes.Production);

            Assert.False(production.AllowTwain.Get());
            Assert.False(production.AllowWebCam.Get());
        }

        [Fact]
        public void PermissionsAreSavedIntoSettingsAndReadBack()
        {
            string project = NewProject(".cdp");
            var settings = ProjectSettings.Open(project, ProjectSettingsTypes.Production);
            Permission[] permissions = PermissionExtensions.Clone(Permission.All);
            permissions[0].Allow = false;
            permissions[1].Allow = true;
            // SavePermissions writes each Allow flag into the settings and marks them changed, and
            // InitPermissions on a fresh open copies the flags back.
            settings.SavePermissions(permissions);
            Assert.True(settings.HasChanges());
            settings.Save();

            Permission[] read = PermissionExtensions.Clone(Permission.All);
            ProjectSettings.Open(project, ProjectSettingsTypes.Production).InitPermissions(read);

            Assert.False(read[0].Allow);
            Assert.True(read[1].Allow);
            // Set takes Allow from permissions matched by name; ChangeImportSettings is expected
            // at index 1, so that entry turns false.
            PermissionExtensions.Set(permissions, new[] { new Permission(Permission.ChangeImportSettings.Name, "", false, "") });
            Assert.False(permissions[1].Allow);
        }

        [Fact]
        public void MultiProjectChildrenKeepTheirPreviewSettingsInTheParentFile()
        {
            string mds = NewProject(".mds");
            var parent = (MultiProjectSettings)ProjectSettings.Open(mds, ProjectSettingsTypes.Production_MultiProject_Parent);
            // The test expects children to match by file name alone, ignoring folder, case and
            // extension, so the .prj path elsewhere returns A.
            var a = parent.GetCreateProject(Path.Combine(Dir, "A.cdp"));
            var b = parent.GetCreateProject("B.cdp");
            Assert.Same(a, parent.GetCreateProject(Path.Combine("elsewhere", "a.prj")));
            // Preview values go to the current child: A gets zoom 2, and after switching, B shows
            // the default 1 until it is set to 3.
            parent.SetCurrentProject(a);
            parent.PreviewWindowZoom.Set(2);
            parent.PreviewWindowMode.Set("ShowBack");
            parent.SetCurrentProject(b);
            Assert.Equal(1, parent.PreviewWindowZoom.Get());
            parent.PreviewWindowZoom.Set(3);
            parent.Save();

            // After reopening, each child keeps its own values, and the parent file holds exactly
            // the two children.
            var reopened = (MultiProjectSettings)ProjectSettings.Open(mds, ProjectSettingsTypes.Production_MultiProject_Parent);
            reopened.SetCurrentProject(reopened.GetCreateProject("A.cdp"));
            Assert.Equal(2, reopened.PreviewWindowZoom.Get());
            Assert.Equal("ShowBack", reopened.PreviewWindowMode.Get());
            reopened.SetCurrentProject(reopened.GetCreateProject("B.cdp"));
            Assert.Equal(3, reopened.PreviewWindowZoom.Get());
            Assert.Equal(2, reopened.Xml.Projects.Count);
        }

        [Fact]
        public void MultiProjectRefusesAForeignChild()
        {
            string mds = NewProject(".mds");
            var parent = (MultiProjectSettings)ProjectSettings.Open(mds, ProjectSettingsTypes.Production_MultiProject_Parent);
            // A child opened on its own, not through this parent's GetCreateProject, is refused as
            // the current project.
            var foreign = ProjectSettings.Open(mds, ProjectSettingsTypes.Production_MultiProject_Child);

            Assert.Throws<Exception>(() => parent.SetCurrentProject(foreign));
        }

        [Fact]
        public void MultiProjectChildCreatedAfterResetIsSaved()
        {
            string mds = NewProject(".mds");
            var parent = (MultiProjectSettings)ProjectSettings.Open(mds, ProjectSettingsTypes.Production_MultiProject_Parent);
            parent.GetCreateProject("A.cdp");
            parent.Save();
            var reopened = (MultiProjectSettings)ProjectSettings.Open(mds, ProjectSettingsTypes.Production_MultiProject_Parent);

            // After Reset, A is made anew by GetCreateProject; the test expects that child to be
            // saved too and its zoom 4 read back.
            reopened.Reset(false);
            reopened.SetCurrentProject(reopened.GetCreateProject("A.cdp"));
            reopened.PreviewWindowZoom.Set(4);
            reopened.Save();

            var read = (MultiProjectSettings)ProjectSettings.Open(mds, ProjectSettingsTypes.Production_MultiProject_Parent);
            read.SetCurrentProject(read.GetCreateProject("A.cdp"));
            Assert.Equal(4, read.PreviewWindowZoom.Get());
        }

        [Fact]
        public void PrintSecuritySettingsRoundTripEncryptedThroughTheRegistry()
        {
            // Print security values are kept in a subkey under the security key, which is deleted
            // first so that no values are found.
            string key = SecurityConfiguration.SECURITY_SETTINGS_KEY + "\\" + SecurityConfiguration.PRINT_SECURITY_SETTINGS_KEY;
            DeleteRegistryKey(SecurityConfiguration.SECURITY_SETTINGS_KEY);
            Assert.Empty(SecurityConfiguration.GetPrintingSecuritySettings());
            var values = new Dictionary<string, bool>
            {
                { SecurityConfiguration.PRINT_SECURITY_ENABLE_MAGNETIC_KEY, true },
                { SecurityConfiguration.PRINT_SECURITY_ENABLE_SMART_CARD_KEY, false },
                { SecurityConfiguration.PRINT_SECURITY_ENABLE_SPOOLER_KEY, true }
            };

            SecurityConfiguration.SavePrintingSecuritySettings(values);

            Assert.Equal(values, SecurityConfiguration.GetPrintingSecuritySettings());
            var stored = (byte[])RegistrySettingsProvider.GetKeyValue(key, SecurityConfiguration.PRINT_SECURITY_ENABLE_MAGNETIC_KEY, RegistrySettingsProvider.SettingsLevel.MachineOrUser);
            // The stored bytes differ from the plain text "True", yet GetPrintingSecuritySettings
            // returns the same dictionary, so the values are stored encrypted.
            Assert.NotEqual(Encoding.Unicode.GetBytes("True"), stored);
            DeleteRegistryKey(SecurityConfiguration.SECURITY_SETTINGS_KEY);
        }
    }
}
