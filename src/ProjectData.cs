/*
 * Holds a list of Project records with their version numbers, data text and images. Projects are
 * looked up by id or path name.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProjectData {
	
	public List<Project> Projects = new List<Project>();
	
	public class Project {
		
		public string pId;
		public string name;
		public string pathName;
		public string version;
		public int tagsVersion;
		public int iconsVersion;
		public int sceneVersion;
		public int soundsVersion;
		public int uiviewVersion;

		public string dataFileText;

		public List<string> sharedProjects;
		
		public Texture2D icon;
		public Texture2D logo;
		
		public Project (string pId, string name, string pathName, string version)
		{
			this.version = version;
			this.pathName = pathName;
			this.name = name;
			this.pId = pId;
		}
	}

	/// <summary>
	/// List.Find returns the first match, or null when none matches. Later duplicates are never
	/// returned.
	/// </summary>
	public Project GetProjectById (string pid)
	{
		return Projects.Find(p => p.pId == pid);
	}
	
	public Project GetProjectByProjectPath (string path) 
	{
		return Projects.Find(p => p.pathName == path);
	}

}
