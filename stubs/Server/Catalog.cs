// Backend replacement (stand-in for the app's server): reads the catalog (projects.json and each
// project's Project.txt) so the server knows the projects, their objects and placeholders.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

public class CatalogPlaceholder { public string Uid, Tag, Position, Rotation; }

public class CatalogObject
{
    public string Uid, ProjectPath, Asset;
    public bool EmptyModel;
    public List<string> Tags = new List<string>();
    public List<CatalogPlaceholder> Placeholders = new List<CatalogPlaceholder>();
}

public class CatalogProject
{
    public string Pid, Name, Path, Version;
    /// <summary>Own objects first, then included ones, in the order the app builds its GameData.</summary>
    public List<CatalogObject> Objects = new List<CatalogObject>();
    public CatalogObject Find(string uid) => Objects.FirstOrDefault(o => o.Uid == uid);
    public CatalogObject FirstWithTag(string tag) => Objects.FirstOrDefault(o => o.Tags.Contains(tag) && !o.EmptyModel);
}

public class Catalog
{
    public readonly string Dir;
    public readonly List<CatalogProject> Projects = new List<CatalogProject>();

    public Catalog(string dir)
    {
        Dir = System.IO.Path.GetFullPath(dir);
        var own = new Dictionary<string, List<CatalogObject>>();
        var includes = new Dictionary<string, JsonArray>();
        var root = JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(Dir, "projects.json")));
        foreach (var p in root["projects"].AsArray())
        {
            var project = new CatalogProject { Pid = (string)p["pid"] ?? string.Empty, Name = (string)p["name"],
                Path = (string)p["pathName"], Version = (string)p["version"] };
            var data = JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(Dir, project.Path, "Project.txt")));
            var objects = new List<CatalogObject>();
            foreach (var o in data["objects"].AsArray())
            {
                var obj = new CatalogObject { Uid = (string)o["uid"], ProjectPath = project.Path, Asset = (string)o["asset"],
                    EmptyModel = o["emptyModel"] != null && o["emptyModel"].ToString() == "1" };
                foreach (var t in o["tags"].AsArray()) obj.Tags.Add((string)t);
                foreach (var ph in (o["placeholders"] as JsonArray) ?? new JsonArray())
                    obj.Placeholders.Add(new CatalogPlaceholder { Uid = (string)ph["uid"], Tag = (string)ph["attachObjectTag"],
                        Position = (string)ph["position"], Rotation = (string)ph["rotation"] });
                objects.Add(obj);
            }
            own[project.Path] = objects;
            includes[project.Path] = data["includeObjects"] as JsonArray;
            Projects.Add(project);
        }
        foreach (var project in Projects)
        {
            project.Objects.AddRange(own[project.Path]);
            foreach (var inc in includes[project.Path] ?? new JsonArray())
            {
                var wanted = inc["objects"].AsArray().Select(n => (string)n).ToList();
                foreach (var o in own[(string)inc["project"]])
                    if (wanted.Count == 0 || wanted.Contains(o.Uid)) project.Objects.Add(o);
            }
        }
    }

    /// <summary>Published projects (those with a pid).</summary>
    public IEnumerable<CatalogProject> Published => Projects.Where(p => p.Pid.Length > 0);
    public CatalogProject ByPid(string pid) => string.IsNullOrEmpty(pid) ? null : Projects.FirstOrDefault(p => p.Pid == pid);
}
