using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BLSoft;
using SuperTicker.ClientAPI;

namespace SuperTicker.PlayerClient
{
	public class Project : IDisposable
	{
		private IDataAccess DataAccess;

		public Project(IDataAccess dataAccess)
		{
			this.DataAccess = dataAccess;
			this.Zones = new Dictionary<string, Zone>();
		}

		/// <summary>
		/// Only takes zones offline; the engine project is not released here.
		/// </summary>
		public void Dispose()
		{
			if (this.Zones != null)
			{
				foreach (var zone in this.Zones) zone.Value.SetOffline();				
			}
		}

#region RCP Data
		public ulong currentRundown;
#endregion

		public static Project FindOrCreateProject(IEngine engine, IDataAccess dataAccess, IList<Project> projectList, dynamic projectData, string basePath)
		{
			if (projectData == null || projectData.path == null) return null;

			Project project = null;
			string filename = null;
			// Candidates are tried in order, so an "_st3.xpf" or ".st3.xpf" variant wins over the
			// plain path. Replace acts on every ".xpf" occurrence, not only the extension; a path
			// without ".xpf" yields the same name three times.
			var candidatePaths = new string[] { projectData.path.Replace(".xpf", "_st3.xpf"), projectData.path.Replace(".xpf", ".st3.xpf"), projectData.path };

			foreach (var candidatePath in candidatePaths) 
			{
				filename = FindProjectFile(candidatePath, basePath);
				if (string.IsNullOrEmpty(filename)) continue;

				// A file already loaded is shared by path; matching is ordinal and case-sensitive,
				// so the same file found under different casing loads twice.
				if (Project.FindProject(projectList, filename, out project)) return project;
				
				// A load failure moves on to the next candidate name rather than giving up.
				if (Project.CreateProject(engine, dataAccess, projectData, filename, out project))
				{
					projectList.Add(project);

					return project;
				}
			}

			//fallback
			if (project == null) BLSoft.ErrorLog.Log(BLSoft.ErrorLogType.Exception, $"Unable to locate project at '{projectData.path}'");

			return null;
		}

		private static string FindProjectFile(string originalFilename, string rootFolder)
		{
			var filename = originalFilename;

			// Try to find the file at its original location
			if (!File.Exists(filename))
			{
				// If the file isn't there then we need to find it somewhere else. first get the filename without a path
				filename = Path.GetFileName(originalFilename);

				// Only search when the root folder exists
				var foundFiles = !Directory.Exists(rootFolder) ? new string[0] : Directory.GetFiles(rootFolder,
					filename,
					SearchOption.AllDirectories);

				// If we havn't found any matches then the file is missing
				if (foundFiles.Length == 0) filename = null;

				// otherwise we'll pick the first match
				else filename = foundFiles[0];
			}

			return filename;
		}

		private static bool FindProject(IList<Project> projectList, string filename, out Project project)
		{
			project = projectList.FirstOrDefault(x => string.Equals(x.ProjectPath, filename));

			return project != null;
		}

		public static bool CreateProject(IEngine engine, IDataAccess dataAccess, dynamic projectData, string filename, out Project project)
		{
			project = new Project(dataAccess);

			ErrorLog.Log(ErrorLogType.Debug, $"Loading project : {filename}");

			// The path is set before loading so the failure log and later lookups agree on the
			// resolved file.
			project.ProjectPath = filename;
			if (!project.LoadProject(engine, filename))
			{
				ErrorLog.Log(ErrorLogType.Exception, $"Project '{filename}' Load Failed");

				project = null;

				return false;
			}

			var graphics = dataAccess.Query(projectData.href);
			// A query result without a graphics list still counts as a successful load, leaving
			// Zones empty.
			if (graphics.graphics != null) foreach (var graphic in graphics.graphics)
			{
				// Graphics with no zone are grouped under "bug".
				dynamic zoneName = graphic.zone == null ? "bug" : graphic.zone;
				Zone zone = null;
				// The first graphic naming a zone creates it; later ones join the same Zone
				// object, keyed with default case-sensitive comparison.
				if (!project.Zones.TryGetValue(zoneName, out zone))
				{
					zone = new Zone(zoneName, project.ProjectInstance, dataAccess);
					project.Zones.Add(zoneName, zone);
				}

				if (zone != null)
				    zone.AddGraphic(graphic.type, graphic.name);

			}

			return true;
		}
#region IZoneControl

		/// <summary>
		/// The zones on this project
		/// </summary>
		public Dictionary<string, Zone> Zones
		{
			get;
			private set;
		}

		/// <summary>
		/// The full path to the loaded project
		/// </summary>
		public string ProjectPath
		{
			get;
			private set;
		}

		/// <summary>
		/// The project instance, will be null if failed to load
		/// </summary>
		public IProject ProjectInstance
		{
			get;
			private set;
		}

		/// <summary>
		/// Load the project from the provided path
		/// </summary>
		private bool LoadProject(IEngine engine, string projectFile)
		{
			if (engine == null) return false;

			var project = engine.GetProject(projectFile);
			if (project != this.ProjectInstance)
				this.ProjectInstance = project;

			// check if loaded
			return this.ProjectInstance != null;
		}

#endregion
	}
}
