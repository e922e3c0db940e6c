/*
 * Wraps a tube mesh around a polyline. Initialize fixes the ring-and-segment topology for a point
 * count and adds the filter and renderer. UpdateTube rewrites vertex positions and normals from
 * world-space points on each call. Callers must pass exactly the point count given to Initialize,
 * or the update is skipped.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace WingsOfTheForgottenGods.Visuals
{
    internal sealed class NidhoggTubeRenderer : MonoBehaviour
    {
        private Mesh _mesh;
        private Vector3[] _vertices,_normals;
        private int _pointCount,_radialSegments;

        internal void Initialize(Material material,int pointCount,int radialSegments)
        {
            _pointCount=pointCount;_radialSegments=radialSegments;
            _vertices=new Vector3[pointCount*radialSegments];_normals=new Vector3[_vertices.Length];
            // Each pair of adjacent rings forms one quad (two triangles) per segment. For example,
            // 10 points and 10 segments give 100 vertices and 540 indices.
            int[] triangles=new int[(pointCount-1)*radialSegments*6];int index=0;
            // next wraps to 0, so the last segment closes the ring against the first.
            for(int p=0;p<pointCount-1;p++)for(int r=0;r<radialSegments;r++){int next=(r+1)%radialSegments;int a=p*radialSegments+r,b=p*radialSegments+next,c=(p+1)*radialSegments+r,d=(p+1)*radialSegments+next;triangles[index++]=a;triangles[index++]=c;triangles[index++]=b;triangles[index++]=b;triangles[index++]=c;triangles[index++]=d;}
            // The vertices start all zero, so the mesh is degenerate until the first UpdateTube.
            _mesh=new Mesh();_mesh.name=gameObject.name+" mesh";_mesh.MarkDynamic();_mesh.vertices=_vertices;_mesh.normals=_normals;_mesh.triangles=triangles;
            gameObject.AddComponent<MeshFilter>().sharedMesh=_mesh;var renderer=gameObject.AddComponent<MeshRenderer>();renderer.sharedMaterial=material;renderer.shadowCastingMode=ShadowCastingMode.On;renderer.receiveShadows=true;
        }

        internal void UpdateTube(Vector3[] worldPoints,float radius,float pulsePhase)
        {
            if(_mesh==null||worldPoints==null||worldPoints.Length!=_pointCount)return;
            for(int p=0;p<_pointCount;p++)
            {
                // Uses a one-sided difference at the two ends and a central difference inside.
                Vector3 tangent=p==0?(worldPoints[1]-worldPoints[0]):p==_pointCount-1?(worldPoints[p]-worldPoints[p-1]):(worldPoints[p+1]-worldPoints[p-1]);
                // A near-zero tangent, from points that coincide, falls back to up so normalizing
                // cannot fail.
                if(tangent.sqrMagnitude<.0001f)tangent=Vector3.up;tangent.Normalize();
                // When the tangent is within about 28 degrees of vertical, forward is used as the
                // reference, so the cross product does not collapse.
                Vector3 reference=Mathf.Abs(Vector3.Dot(tangent,Vector3.up))>.88f?Vector3.forward:Vector3.up;
                Vector3 side=Vector3.Cross(tangent,reference).normalized;Vector3 up=Vector3.Cross(tangent,side).normalized;
                // The radius tapers from 1.05 times at the base to 0.58 times at the tip, and a
                // per-point pulse scales it by 0.56 to 1.0.
                float t=p/(float)(_pointCount-1);float taper=radius*(.78f+.22f*Mathf.Sin(pulsePhase+p*1.41f))*Mathf.Lerp(1.05f,.58f,t);
                // Points are converted into this transform's local space because mesh vertices are
                // local.
                for(int r=0;r<_radialSegments;r++){float angle=r/(float)_radialSegments*Mathf.PI*2f;Vector3 outward=side*Mathf.Cos(angle)+up*Mathf.Sin(angle);int i=p*_radialSegments+r;_vertices[i]=transform.InverseTransformPoint(worldPoints[p]+outward*taper);_normals[i]=transform.InverseTransformDirection(outward).normalized;}
            }
            // Bounds are recomputed so culling follows the moved vertices.
            _mesh.vertices=_vertices;_mesh.normals=_normals;_mesh.RecalculateBounds();
        }

        private void OnDestroy(){if(_mesh)Destroy(_mesh);_mesh=null;}
    }
}
