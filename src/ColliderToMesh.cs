/*
 * Turns the outline of the attached PolygonCollider2D into a flat filled mesh shown by the
 * MeshRenderer, but only when the saved "LD" preference is 1. Awake caches the three required
 * components, Start reads the preference, and only then does BuildMesh triangulate the collider
 * points.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PolygonCollider2D))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class ColliderToMesh : MonoBehaviour
{
    public float featherOffset;
    public float uvAngle;
    public Vector2 uvScale;
    public Vector2 uvOffset;

    private PolygonCollider2D myPc2;
    private MeshFilter myMeshFilter;
    private MeshRenderer myMeshRenderer;

    // Use this for initialization
    void Awake()
    {
        myPc2 = GetComponent<PolygonCollider2D>();
        myMeshFilter = GetComponent<MeshFilter>();
        myMeshRenderer = GetComponent<MeshRenderer>();
    }

    // Use this for initialization
    void Start()
    {
        // With no stored value, the default 0 keeps the renderer off, and no mesh is built.
        myMeshRenderer.enabled = PlayerPrefs.GetInt("LD", 0) == 1;
        if (myMeshRenderer.enabled)
        {
            BuildMesh();
        }
    }

    private void BuildMesh()
    {
        int totalPoints = myPc2.points.Length;
        List<Vector2> vertices2D = new List<Vector2>(totalPoints);
        List<Vector3> vertices = new List<Vector3>(totalPoints);

        for (int i = 0; i < totalPoints; i++)
        {
            vertices2D.Add(myPc2.points[i]);
            vertices.Add(new Vector3(vertices2D[i].x, vertices2D[i].y, 0));
        }

        // The returned indices are used directly as triangles, so they must refer to the same
        // point order as vertices.
        Magic.Visual.MagicTriangulator tr = new Magic.Visual.MagicTriangulator(vertices2D);
        List<int> indices = tr.Triangulate();

        // Create the Mesh
        Mesh msh = new Mesh();
        msh.vertices = vertices.ToArray();
        msh.triangles = indices.ToArray();

        myMeshFilter.mesh = msh;
    }
}
