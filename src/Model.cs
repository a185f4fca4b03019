/*
 * Builds the lectern's mesh from lectern.obj in the given folder and adds a MeshFilter and
 * MeshRenderer to the parent's object. Only v and f lines are read; every other line is skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace BindingLectern {
    internal static class Model {
        // Reads the OBJ's vertices and faces, fanning each face into triangles.
        internal static void Load(Transform parent, string folder) {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "lectern.obj"))) {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                if (parts[0] == "v") vertices.Add(new Vector3(Number(parts[1]), Number(parts[2]), Number(parts[3])));
                // Fans each face from its first point, so face 1 2 3 4 becomes indices 0,1,2 and
                // 0,2,3.
                if (parts[0] == "f") for (int i = 3; i < parts.Length; i++) triangles.AddRange(new[] { Index(parts[1]), Index(parts[i - 1]), Index(parts[i]) });
            }
            Mesh mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            parent.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            parent.gameObject.AddComponent<MeshRenderer>();
        }
        static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
        /// <summary>
        /// Keeps the part before the first slash of forms such as 5/2/1 and subtracts one, so OBJ's
        /// 1-based 5 becomes 4.
        /// </summary>
        static int Index(string text) { return int.Parse(text.Split('/')[0]) - 1; }
    }
}
