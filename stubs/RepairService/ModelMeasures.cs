/*
 * Stand-in for the remote repair service: reads the triangles of an STL (binary or ASCII), OBJ or
 * 3MF model and measures them as the service's result description reports them, every value a
 * string in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace RepairService
{
    public static class ModelMeasures
    {
        /// <summary>
        /// Corners are joined where their coordinates are equal. An edge is shared by the faces
        /// that use its two corners; shells are faces joined by shared edges, holes are loops of
        /// edges that only one face uses.
        /// </summary>
        public static JsonObject Measure(string fileName, string fileId, byte[] data)
        {
            Stopwatch watch = Stopwatch.StartNew();
            List<Vector3[]> triangles = Read(fileName, data);
            if (triangles.Count == 0)
            {
                throw new InvalidDataException("it holds no triangles.");
            }
            var corners = new Dictionary<Vector3, int>();
            var edges = new Dictionary<(int, int), List<int>>();
            var directed = new HashSet<(int, int)>();
            Vector3 min = triangles[0][0], max = min;
            double area = 0, volume = 0;
            bool orientable = true;
            for (int face = 0; face < triangles.Count; face++)
            {
                Vector3[] t = triangles[face];
                area += Vector3.Cross(t[1] - t[0], t[2] - t[0]).Length() / 2;
                volume += Vector3.Dot(t[0], Vector3.Cross(t[1], t[2])) / 6.0;
                int[] ids = t.Select(v => corners.TryGetValue(v, out int id) ? id : corners[v] = corners.Count).ToArray();
                for (int k = 0; k < 3; k++)
                {
                    min = Vector3.Min(min, t[k]);
                    max = Vector3.Max(max, t[k]);
                    int a = ids[k], b = ids[(k + 1) % 3];
                    orientable &= directed.Add((a, b));
                    var key = (Math.Min(a, b), Math.Max(a, b));
                    if (!edges.TryGetValue(key, out List<int> faces))
                    {
                        edges[key] = faces = new List<int>();
                    }
                    faces.Add(face);
                }
            }
            var shells = new UnionFind(triangles.Count);
            var loops = new UnionFind(corners.Count);
            var boundary = new HashSet<int>();
            foreach (var (edge, faces) in edges)
            {
                faces.ForEach(face => shells.Union(faces[0], face));
                if (faces.Count == 1)
                {
                    loops.Union(edge.Item1, edge.Item2);
                    boundary.Add(edge.Item1);
                }
            }
            bool manifold = edges.Values.All(faces => faces.Count == 2);
            int holes = boundary.Select(loops.Find).Distinct().Count();
            Vector3 size = max - min;
            return new JsonObject
            {
                ["fileuuid"] = fileId, ["filemd5"] = Convert.ToHexStringLower(MD5.HashData(data)),
                ["elapsedtime"] = Text(watch.Elapsed.TotalSeconds), ["filesize"] = Text(data.Length),
                ["minx"] = Text(min.X), ["miny"] = Text(min.Y), ["minz"] = Text(min.Z),
                ["maxx"] = Text(max.X), ["maxy"] = Text(max.Y), ["maxz"] = Text(max.Z),
                ["sizex"] = Text(size.X), ["sizey"] = Text(size.Y), ["sizez"] = Text(size.Z),
                ["facecount"] = Text(triangles.Count), ["area"] = Text(area), ["volume"] = Text(volume),
                ["shellcount"] = Text(Enumerable.Range(0, triangles.Count).Select(shells.Find).Distinct().Count()),
                ["holecount"] = Text(holes), ["ismanifold"] = Text(manifold), ["isorientable"] = Text(orientable),
                ["isnice"] = Text(manifold && orientable && holes == 0),
            };
        }

        private static string Text(IConvertible value)
        {
            return value is bool flag ? (flag ? "true" : "false") : value.ToString(CultureInfo.InvariantCulture);
        }

        private static List<Vector3[]> Read(string fileName, byte[] data)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".stl":
                    return ReadStl(data);
                case ".obj":
                    return ReadObj(Encoding.UTF8.GetString(data));
                case ".3mf":
                    return Read3mf(data);
                default:
                    throw new InvalidDataException("the format of '" + fileName + "' is not known.");
            }
        }

        /// <summary>
        /// Binary when the triangle count at byte 80 gives the file's length, else ASCII.
        /// </summary>
        private static List<Vector3[]> ReadStl(byte[] data)
        {
            if (data.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(data, 80) == data.Length)
            {
                var triangles = new List<Vector3[]>();
                for (int offset = 84; offset < data.Length; offset += 50)
                {
                    triangles.Add(new[] { 12, 24, 36 }.Select(at => new Vector3(BitConverter.ToSingle(data, offset + at),
                        BitConverter.ToSingle(data, offset + at + 4), BitConverter.ToSingle(data, offset + at + 8))).ToArray());
                }
                return triangles;
            }
            List<Vector3> vertices = Lines(Encoding.ASCII.GetString(data)).Where(words => words[0] == "vertex").Select(Vertex).ToList();
            if (vertices.Count % 3 != 0)
            {
                throw new InvalidDataException("an ASCII STL facet does not have three vertices.");
            }
            return vertices.Chunk(3).ToList();
        }

        /// <summary>
        /// Faces may have more than three corners and are fanned from the first; indices count
        /// from 1, or back from the last vertex when negative.
        /// </summary>
        private static List<Vector3[]> ReadObj(string text)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<Vector3[]>();
            foreach (string[] words in Lines(text))
            {
                if (words[0] == "v")
                {
                    vertices.Add(Vertex(words));
                }
                else if (words[0] == "f")
                {
                    Vector3[] face = words.Skip(1).Select(word => int.Parse(word.Split('/')[0], CultureInfo.InvariantCulture))
                        .Select(index => vertices[index < 0 ? vertices.Count + index : index - 1]).ToArray();
                    for (int k = 1; k + 1 < face.Length; k++)
                    {
                        triangles.Add(new[] { face[0], face[k], face[k + 1] });
                    }
                }
            }
            return triangles;
        }

        /// <summary>
        /// Reads every mesh of the package's model part; build items and transforms are not applied.
        /// </summary>
        private static List<Vector3[]> Read3mf(byte[] data)
        {
            using var package = new ZipArchive(new MemoryStream(data));
            ZipArchiveEntry part = package.Entries.FirstOrDefault(entry => entry.FullName.EndsWith(".model", StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidDataException("the 3MF package holds no model part.");
            using Stream stream = part.Open();
            var triangles = new List<Vector3[]>();
            foreach (XElement mesh in Named(XDocument.Load(stream), "mesh"))
            {
                List<Vector3> vertices = Named(mesh, "vertex")
                    .Select(v => new Vector3((float)v.Attribute("x"), (float)v.Attribute("y"), (float)v.Attribute("z"))).ToList();
                triangles.AddRange(Named(mesh, "triangle")
                    .Select(t => new[] { "v1", "v2", "v3" }.Select(corner => vertices[(int)t.Attribute(corner)]).ToArray()));
            }
            return triangles;
        }

        private static IEnumerable<XElement> Named(XContainer container, string localName)
        {
            return container.Descendants().Where(element => element.Name.LocalName == localName);
        }

        private static IEnumerable<string[]> Lines(string text)
        {
            return text.Split('\n').Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(words => words.Length > 0);
        }

        private static Vector3 Vertex(string[] words)
        {
            return new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture));
        }

        private sealed class UnionFind
        {
            private readonly int[] m_Parent;

            public UnionFind(int count)
            {
                m_Parent = Enumerable.Range(0, count).ToArray();
            }

            public int Find(int item)
            {
                while (m_Parent[item] != item)
                {
                    item = m_Parent[item] = m_Parent[m_Parent[item]];
                }
                return item;
            }

            public void Union(int a, int b)
            {
                m_Parent[Find(a)] = Find(b);
            }
        }
    }
}
