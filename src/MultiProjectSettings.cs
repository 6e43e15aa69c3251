/*
 * Holds one production settings object per project listed in the loaded settings file, and sends
 * four preview-window properties to whichever child is current. Load fills the base Xml and then
 * wraps each element of Xml.Projects in a child ProjectSettings that holds that same element, so
 * edits made through a child are written out by the parent's Save. GetCreateProject adds an
 * unknown project to both the child list and Xml.Projects. SetCurrentProject must be called with a
 * listed child before any of the four redirected properties is read or written, because
 * currentProject starts out null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELLENOR
{
    public class MultiProjectSettings : ProjectSettings
    {

        /// <summary>
        /// Target of the redirected preview properties; it is assigned only through
        /// SetCurrentProject and stays null until then.
        /// </summary>
        ProjectSettings currentProject;
        List<ProjectSettings> projects;

        public MultiProjectSettings(ProjectSettings parent)
            :
            base("Production_MultiProject_Parent", parent)
        {

            this.currentProject = null;
            this.projects = new List<ProjectSettings>();

            // we only provide a few properties to be overriden by "child" ProjectSettings (those that are not in Project.xml)
            this.PreviewWindowZoom = new ProjectProperty<double>(this, "PreviewWindowZoom", 0,

                    delegate () { return this.currentProject.PreviewWindowZoom.Get(); },

                    delegate (double value) { this.currentProject.PreviewWindowZoom.Set(value); }
                );

            this.PreviewWindowOrientation = new ProjectProperty<string>(this, "PreviewWindowOrientation", null,

                    delegate () { return this.currentProject.PreviewWindowOrientation.Get(); },

                    delegate (string value) { this.currentProject.PreviewWindowOrientation.Set(value); }
                );

            this.PreviewWindowMode = new ProjectProperty<string>(this, "PreviewWindowMode", null,

                    delegate () { return this.currentProject.PreviewWindowMode.Get(); },

                    delegate (string value) { this.currentProject.PreviewWindowMode.Set(value); }
                );

            this.PreviewWindowMagneticStripeIsVisible = new ProjectProperty<bool>(this, "PreviewWindowMagneticStripeIsVisible", false,

                    delegate () { return this.currentProject.PreviewWindowMagneticStripeIsVisible.Get(); },

                    delegate (bool value) { this.currentProject.PreviewWindowMagneticStripeIsVisible.Set(value); }
                );

        }

        protected override void Load(string filePath)
        {

            // Runs first so that Xml holds the freshly read or newly created data before children
            // are built from its Projects list. The same override is also reached when Reset calls
            // Load, and after a deleted file the list ends up empty.
            base.Load(filePath);

            // The list is rebuilt on each Load, so a Reset leaves no child of the old xml.
            this.projects.Clear();

            foreach (var p in Xml.Projects)
            {

                // The child keeps a reference to the element p itself rather than a copy, which is
                // how its changes reach the parent's file.
                var project = new ProjectSettings("Production_MultiProject_Child", this, p);

                this.projects.Add(project);
            }
        }

        public void SetCurrentProject(ProjectSettings project)
        {

            // Contains uses Equals, which ProjectSettings does not override, so only an instance
            // taken from this object's list passes. After a new Load the list holds new instances,
            // and the current project has to be set again.
            if (!this.projects.Contains(project)) throw new Exception("Specified project is not part of the MultiProjectUserSettings");

            this.currentProject = project;
        }

        public ProjectSettings GetCreateProject(string projectFilePath)
        {

            string name = ProjectSettings.GetProjectName(projectFilePath);

            // The lookup ignores case, so "Badge.prj" and "C:\jobs\badge.PRJ" both resolve to an
            // existing child named Badge.
            var project = FindProjectByName(name);

            if (project == null)
            {

                var projectXml = new ProjectSettingsXml();

                projectXml.Name = ProjectSettings.GetProjectName(projectFilePath);

                project = new ProjectSettings("Production_MultiProject_Child", this, projectXml);

                this.projects.Add(project);

                // Adding the element to Xml.Projects makes the new child part of the file the
                // parent writes on Save.
                this.Xml.Projects.Add(project.Xml);
            }

            return project;
        }

        private ProjectSettings FindProjectByName(string name)
        {

            foreach (var p in projects)
            {

                if (string.Compare(p.Xml.Name, name, true) == 0) return p;
            }

            return null;

        }
    }
}
