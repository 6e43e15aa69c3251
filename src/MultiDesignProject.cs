/*
 * Holds a set of design project files plus a rule that picks one of them for each data row. The
 * rule is either Simple mode, which matches a column value, or Age mode, which matches the
 * person's current age from a birthday column. All state lives in one MultiDesignProjectXml
 * object: Open reads it, and Save or SaveAs write it back as version 1 through a shared
 * XmlSerializer. FindMappedProject and IsValidDiscriminator take a row, match it against the
 * mapping entries, and resolve the matching name through Projects. The first entry of Projects is
 * the primary project and supplies the cached connection settings, which RemoveProject and
 * SetPrimaryProject clear.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TELLENOR
{
	public class MultiDesignProject
	{
		/// <summary>
		/// All properties and lookups read and write this object, so changes reach disk only
		/// through Save or SaveAs.
		/// </summary>
		private MultiDesignProjectXml xml;
		private string location;

		/// <summary>
		/// Filled lazily by ConnectionSettings from the primary project's file; null means not
		/// loaded yet.
		/// </summary>
		private Common.ProjectConnectionSettings connSettings;

		private static XmlSerializer serializer = new XmlSerializer(typeof(MultiDesignProjectXml));

		/// <summary>
		/// A new instance has no location, so Save throws until SaveAs has given it a path.
		/// </summary>
		public MultiDesignProject()
		{
			xml = new MultiDesignProjectXml();
			xml.Mode = MappingMode.Simple;
			xml.Projects = new List<MappedProject>();
			xml.SimpleMapping = new List<SimpleMappedProject>();

			connSettings = null;
		}

		public void Open(string location)
		{

			// This local shadows the field. The field is assigned only after deserialization
			// succeeds, so a failed read leaves the previous state untouched.
			MultiDesignProjectXml xml = null;


			using (var reader = File.OpenText(location))
			{
				xml = (MultiDesignProjectXml)serializer.Deserialize(reader);
			}

			this.location = location;
			this.xml = xml;
			connSettings = null;

			// Version 0 files keep their projects only in the PROJECT elements. Open rebuilds
			// Projects from them, so two PROJECT entries become two MappedProjects with the same
			// names and paths, and the rest of the class can rely on Projects alone.
			if (this.xml.Version == 0)
			{
				xml.Projects = new List<MappedProject>();
				foreach (var p in xml.SimpleMapping)
				{
					xml.Projects.Add(new MappedProject() { Name = p.PROJECT_NAME, FilePath = p.FILE_PATH });
				}
			}
		}

		public void Save()
		{
			if (string.IsNullOrEmpty(location))
				throw new System.Exception("Multi project's file location is unknown");

			// Written as version 1 so a reopened file keeps its Projects list and skips the
			// conversion in Open.
			xml.Version = 1;
			using (StreamWriter writer = File.CreateText(location))
			{
				serializer.Serialize(writer, xml);
			}
		}

		public void SaveAs(string location)
		{
			// Unlike Save, this needs no known location; the new path is recorded only after
			// writing succeeds.
			xml.Version = 1;
			using (StreamWriter writer = File.CreateText(location))
			{
				serializer.Serialize(writer, xml);
			}

			this.location = location;
		}

		public MultiDesignProjectXml Xml
		{
			get
			{
				if (xml == null)
					throw new System.InvalidOperationException("Multi project xml definition is only available when openning existing document");

				return xml;
			}
		}

		public MappingMode Mode { get { return xml.Mode; } }

		/// <summary>
		/// Returns a copy, so changing the array does not change the project list.
		/// </summary>
		public MappedProject[] Projects { get { return xml.Projects.ToArray(); } }

		public string[] ProjectsNames
		{
			get
			{
				var list = new List<string>();
				foreach (var p in Projects)
				{
					list.Add(p.Name);
				}

				return list.ToArray();
			}
		}

		public string[] ProjectsFiles
		{
			get
			{
				var list = new List<string>();
				foreach (var p in Projects)
				{
					list.Add(p.FilePath);
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// Reading this property changes the saved state. It creates an empty AgeMapping if none
		/// exists, and adds a default entry (ages 0 to 0, card name equal to the project name) for
		/// each project that has none. Existing entries are kept, even those whose project is gone.
		/// </summary>
		public AgeMappedProject[] AgeMappedProjects
		{
			get
			{
				if (xml.AgeMapping == null)
				{
					xml.AgeMapping = new AgeMapping()
					{
						BirthdayColumn = "",
						CardNameColumn = "",
						Projects = new List<AgeMappedProject>()
					};
				}

				foreach (var p in xml.Projects)
				{
					var m = FindAgeMappedProjectByName(p.Name);
					if (m == null)
					{
						m = new AgeMappedProject()
						{
							ProjectName = p.Name,
							From = 0,
							To = 0,
							CardName = p.Name
						};

						xml.AgeMapping.Projects.Add(m);
					}
				}

				return xml.AgeMapping.Projects.ToArray();
			}
		}


		public AgeMappedProject FindAgeMappedProjectByName(string projectName)
		{
			if (xml.AgeMapping == null)
				return null;

			foreach (var p in xml.AgeMapping.Projects)
			{
				// Exact, case-sensitive match, unlike FindProjectByName, which ignores case.
				if (p.ProjectName == projectName)
					return p;
			}

			return null;
		}

		public SimpleMappedProject FindSimpleMappedProjectByName(string projectName)
		{
			if (xml.SimpleMapping == null)
				return null;

			foreach (var p in xml.SimpleMapping)
			{
				if (p.PROJECT_NAME == projectName)
					return p;
			}

			return null;
		}


		/// <summary>
		/// The name comes from Project.GetCardName; adding the same path twice gives two entries.
		/// </summary>
		public void AddProject(string filePath)
		{
			var m = new MappedProject()
			{
				FilePath = filePath,
				Name = Project.GetCardName(filePath)
			};

			xml.Projects.Add(m);
		}

		public string DefaultProject { get { return xml.DEFAULT_PROJECT; } set { xml.DEFAULT_PROJECT = value; } }
		public string OverwritePrinter { get { return xml.OVERWRITE_PRINTER; } set { xml.OVERWRITE_PRINTER = value; } }
		public string OverwriteColumn { get { return xml.OVERWRITE_COLUMN; } set { xml.OVERWRITE_COLUMN = value; } }

		/// <summary>
		/// Switching to Simple mode drops the whole AgeMapping but keeps any existing simple
		/// entries.
		/// </summary>
		public void SetSimpleMapping(string columnName)
		{
			xml.Mode = MappingMode.Simple;
			xml.COLUMN_MAPPING = columnName;
			if (xml.SimpleMapping == null)
				xml.SimpleMapping = new List<SimpleMappedProject>();

			xml.AgeMapping = null;
		}

		public string SimpleMappingColumnName { get { return xml.COLUMN_MAPPING; } }

		public void AddSimpleMappedProject(string filePath, string columnValue)
		{
			// Checked because SetAgeMapping sets SimpleMapping to null, and Add would fail on it.
			if (Mode != MappingMode.Simple)
				throw new System.InvalidOperationException("Current mapping mode " + Mode + " does not allow to add new simple mapped project");

			var newP = new SimpleMappedProject();
			newP.FILE_PATH = filePath;
			newP.PROJECT_NAME = Project.GetCardName(newP.FILE_PATH);
			newP.COLUMN_VALUE = columnValue;
			newP.IS_DEFAULT = false;

			xml.SimpleMapping.Add(newP);
		}

		/// <summary>
		/// Switching to Age mode keeps existing age entries but clears the simple column name and
		/// all simple entries.
		/// </summary>
		public void SetAgeMapping(string birthdayColumn, string cardNameColumn)
		{
			xml.Mode = MappingMode.Age;
			if (xml.AgeMapping == null)
				xml.AgeMapping = new AgeMapping() { Projects = new List<AgeMappedProject>() };
			xml.AgeMapping.BirthdayColumn = birthdayColumn;
			xml.AgeMapping.CardNameColumn = cardNameColumn;

			xml.COLUMN_MAPPING = "";
			xml.SimpleMapping = null;
		}

		public MappedProject GetProjectByName(string projectName)
		{
			var r = FindProjectByName(projectName);

			if (r == null)
				throw new System.ArgumentException("Project with name: " + projectName + " was not found");

			return r;
		}

		public MappedProject FindProjectByName(string projectName)
		{
			foreach (var p in xml.Projects)
			{
				// The third argument makes the comparison ignore case.
				if (string.Compare(p.Name, projectName, true) == 0)
					return p;
			}

			return null;
		}

		public MappedProject FindProjectBySimpleValue(string value)
		{
			// SimpleMapping is null in Age mode, so this lookup only works in Simple mode. The
			// first entry with an equal value wins, and GetProjectByName throws if that entry
			// names a project that is not in Projects.
			foreach (var p in xml.SimpleMapping)
			{
				if (p.COLUMN_VALUE == value)
					return GetProjectByName(p.PROJECT_NAME);
			}

			return null;
		}

		public MappedProject FindProjectByBirthday(System.DateTime birthday)
		{
			// The first entry whose range holds today wins, so entry order decides overlapping
			// ranges.
			foreach (var p in xml.AgeMapping.Projects)
			{
				if (BirthdayInRange(p, birthday))
					return GetProjectByName(p.ProjectName);
			}

			return null;
		}

		/// <summary>
		/// Checks the person's current age. For From 3 and To 5 with birth day B, the window runs
		/// from B plus 3 years to one hour before B plus 6 years, so ages 3 through 5 match, both
		/// inclusive.
		/// </summary>
		public static bool BirthdayInRange(AgeMappedProject project, System.DateTime birthday)
		{

			var birthdayWithFrom = birthday.AddYears(project.From);
			var birthdayWithTo = birthday.AddYears(project.To + 1).Subtract(System.TimeSpan.FromHours(1));
			// Uses local current time, so the same birthday can map differently on another day.
			var tm = System.DateTime.Now;
			return tm >= birthdayWithFrom && tm < birthdayWithTo;
		}

		public bool IsValidDiscriminator(System.Data.DataRow row)
		{
			if (Mode == MappingMode.Simple)
			{
				// A DBNull cell turns into an empty string, which matches only an entry whose
				// value is empty.
				var val = row[SimpleMappingColumnName].ToString();
				return IsValidSimpleValue(val);
			}
			else if (Mode == MappingMode.Age)
			{
				var val = row[xml.AgeMapping.BirthdayColumn];
				if (val == System.DBNull.Value)
					return false;

				// A direct cast, so the column must hold a DateTime; any other type throws.
				var birthday = (System.DateTime)val;

				return IsValidBirthdayValue(birthday);
			}
			else
				throw new System.Exception("Unsupported multi design project type " + Mode);
		}

		bool IsValidBirthdayValue(System.DateTime birthday)
		{
			return FindProjectByBirthday(birthday) != null;
		}

		public bool IsValidSimpleValue(string val)
		{
			return FindProjectBySimpleValue(val) != null;
		}

		/// <summary>
		/// Changes the given entry in place; the result is always true.
		/// </summary>
		public bool UpdateData(AgeMappedProject ageMappedProject, int from, int to, string cardName)
		{
			ageMappedProject.From = from;
			ageMappedProject.To = to;
			ageMappedProject.CardName = cardName;

			return true;
		}

		public MappedProject FindProjectByPath(string projectFilePath)
		{
			foreach (var p in xml.Projects)
			{
				if (string.Compare(p.FilePath, projectFilePath, true) == 0)
					return p;
			}

			return null;
		}

		/// <summary>
		/// Also removes the age and simple entries that share the project's name. The cache is
		/// cleared because the primary project may have changed.
		/// </summary>
		public void RemoveProject(MappedProject project)
		{
			xml.Projects.Remove(project);
			connSettings = null;

			var ca = FindAgeMappedProjectByName(project.Name);
			if (ca != null)
				xml.AgeMapping.Projects.Remove(ca);

			var cs = FindSimpleMappedProjectByName(project.Name);
			if (cs != null)
				xml.SimpleMapping.Remove(cs);
		}

		/// <summary>
		/// Moving the project to the front makes it PrimaryProject, and the cached connection
		/// settings belong to the old primary.
		/// </summary>
		public void SetPrimaryProject(MappedProject project)
		{
			if (!xml.Projects.Contains(project))
				throw new System.ArgumentException("Specified project cannot be set as primary since it is not part of the multi project's list");

			xml.Projects.Remove(project);
			xml.Projects.Insert(0, project);
			connSettings = null;
		}

		public MappedProject PrimaryProject
		{
			get
			{
				// Throws when Projects is empty.
				return xml.Projects[0];
			}
		}

		public Common.ProjectConnectionSettings ConnectionSettings
		{
			get
			{
				if (connSettings == null)
				{
					var primaryProject = PrimaryProject;
					var xmlDoc = new System.Xml.XmlDocument();
					xmlDoc.Load(primaryProject.FilePath);
					// The path matches the first DataSource element anywhere in the file; its
					// trimmed text is deserialized.
					var node = xmlDoc.DocumentElement.SelectSingleNode("//DataSource");
					if (node == null)
						throw new System.Exception("Cannot load connection settings from project: " + primaryProject.FilePath);

					connSettings = (Common.ProjectConnectionSettings)Common.Enums.DesirializeObject(node.InnerText.Trim());
				}

				return connSettings;
			}
		}

		public string GetPrimaryProjectPath()
		{
			return xml.Projects[0].FilePath;
		}

		/// <summary>
		/// Returns the mapped project name, or DefaultProject when nothing matches, or null. A
		/// column missing from the dictionary throws. An empty simple value skips the lookup. In
		/// Age mode Convert.ToDateTime is used, so string dates are also accepted, unlike the cast
		/// in IsValidDiscriminator.
		/// </summary>
		public string FindMappedProject(Dictionary<string, object> row)
		{
			string prj = null;

			if (Mode == MappingMode.Simple)
			{
				var valueObj = row[SimpleMappingColumnName];
				var value = valueObj == null ? null : valueObj.ToString();
				if (!string.IsNullOrEmpty(value))
				{
					var mapped = FindProjectBySimpleValue(value);
					if (mapped != null)
						prj = mapped.Name;
				}
			}
			else if (Mode == MappingMode.Age)
			{
				var birthdayObj = row[Xml.AgeMapping.BirthdayColumn];
				if (birthdayObj != System.DBNull.Value)
				{
					var birthday = System.Convert.ToDateTime(birthdayObj);
					var mapped = FindProjectByBirthday(birthday);
					if (mapped != null)
						prj = mapped.Name;
				}

			}
			else
				throw new System.Exception("Unsupported multi design project mode: " + Mode);

			if (prj == null)
			{
				// DefaultProject is returned as it is, without checking that it names a project in
				// Projects.
				if (!string.IsNullOrEmpty(DefaultProject))
				{
					prj = DefaultProject;
				}
			}

			return prj;
		}
	}

	#region Serializer

	/// <summary>
	/// The root element of the saved file is named MAPPING.
	/// </summary>
	[XmlType(TypeName = "MAPPING")]
	public class MultiDesignProjectXml
	{
		public int Version { get; set; }
		public MappingMode Mode { get; set; }

		public List<MappedProject> Projects { get; set; }

		public AgeMapping AgeMapping { get; set; }

		public string COLUMN_MAPPING { get; set; }

		public string DEFAULT_PROJECT { get; set; }

		//Override printer settings
		public string OVERWRITE_PRINTER { get; set; }
		public string OVERWRITE_COLUMN { get; set; }

		/// <summary>
		/// Stored as raw text so any value in the file loads. Only "True" or "true" read as true,
		/// and writing stores "true" or "false".
		/// </summary>
		[XmlElement(ElementName = "USE_PRIMARY_PROJECT_PRINTER")]
		public string USE_PRIMARY_PROJECT_PRINTER_RAW { get; set; }

		[XmlIgnore]
		public bool USE_PRIMARY_PROJECT_PRINTER
		{
			get
			{
				if (this.USE_PRIMARY_PROJECT_PRINTER_RAW == "True" ||
				   this.USE_PRIMARY_PROJECT_PRINTER_RAW == "true")
					return true;
				return false;
			}
			set { this.USE_PRIMARY_PROJECT_PRINTER_RAW = value ? "true" : "false"; }
		}

		[XmlElement(ElementName = "USE_PRIMARY_PROJECT_UPDATEPRINT_COLUMNNAME")]
		public string USE_PRIMARY_PROJECT_UPDATEPRINT_COLUMNNAME_RAW { get; set; }

		[XmlIgnore]
		public bool USE_PRIMARY_PROJECT_UPDATEPRINT_COLUMNNAME
		{
			get
			{
				if (this.USE_PRIMARY_PROJECT_UPDATEPRINT_COLUMNNAME_RAW == "True" ||
				   this.USE_PRIMARY_PROJECT_UPDATEPRINT_COLUMNNAME_RAW == "true")
					return true;
				return false;
			}
			set { this.USE_PRIMARY_PROJECT_UPDATEPRINT_COLUMNNAME_RAW = value ? "true" : "false"; }
		}

		/// <summary>
		/// Serialized as repeated PROJECT elements directly under the root, with no wrapper
		/// element.
		/// </summary>
		[XmlElement("PROJECT")]
		public List<SimpleMappedProject> SimpleMapping { get; set; }

		/// <summary>
		/// Does the same version 0 conversion as Open but returns a new list without storing it.
		/// </summary>
		public List<MappedProject> GetProjects()
		{
			if (Version == 0)
			{
				var list = new List<MappedProject>();

				foreach (var p in SimpleMapping)
				{
					list.Add(new MappedProject()
					{
						Name = p.PROJECT_NAME,
						FilePath = p.FILE_PATH
					});
				}

				return list;
			}
			else
			{
				return this.Projects;
			}
		}

	}

	public class AgeMapping
	{
		public string BirthdayColumn { get; set; }
		public string CardNameColumn { get; set; }
		public List<AgeMappedProject> Projects { get; set; }
	}

	[XmlType(TypeName = "Project")]
	public class AgeMappedProject
	{
		public string ProjectName { get; set; }
		public string CardName { get; set; }

		/// <summary>
		/// From and To are ages in years, both inclusive, as BirthdayInRange uses them.
		/// </summary>
		public int From { get; set; }
		public int To { get; set; }
	}

	public class MappedProject
	{
		public string Name { get; set; }
		public string FilePath { get; set; }
	}

	public class SimpleMappedProject
	{
		public string FILE_PATH { get; set; }
		public string PROJECT_NAME { get; set; }
		public string COLUMN_VALUE { get; set; }
		public bool IS_DEFAULT { get; set; }
	}

	#endregion
}
