/*
 * Draws a timed binding effect around a Character. Nine tendril tubes spiral up the body, and each
 * carries a sphere that slides along it, under a flickering red point light and an optional
 * looping sound. Attach parents a new object to the target and calls Initialize, which builds the
 * material, light, audio and child meshes once. LateUpdate then recomputes every tendril's points
 * each frame and destroys the object once the target is gone or the duration has elapsed. A static
 * counter shared by all instances limits concurrent hold loops to MaxBindAudio, and OnDestroy
 * gives back the slot and the material.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace WingsOfTheForgottenGods.Visuals
{
    internal sealed class NidhoggBindVfx : MonoBehaviour
    {
        private const int BindTubeCount=9,MaxBindAudio=4;
        private const string HoldAudioClip="nidhogg_tentacle_hold";
        /// <summary>
        /// Shared by every instance. It rises only when PlayLoopOn returns a source and falls in
        /// OnDestroy, so it counts the loops that were started here and are still live.
        /// </summary>
        private static int _activeAudioLoops;
        private Character _target;
        private Material _material;
        private readonly NidhoggTubeRenderer[] _tubes=new NidhoggTubeRenderer[BindTubeCount];
        private readonly Transform[] _clots=new Transform[BindTubeCount];
        /// <summary>
        /// Initialize allocates each inner array once, and LateUpdate reuses it every frame. Its
        /// length of 10 must equal the point count passed to the matching tube, because UpdateTube
        /// ignores arrays of any other length.
        /// </summary>
        private readonly Vector3[][] _points=new Vector3[BindTubeCount][];
        private float _startedAt,_duration;
        private Light _glow;
        private AudioSource _holdAudio;
        /// <summary>
        /// Set only when this instance took a shared audio slot, so OnDestroy decrements the
        /// counter once, and only for owners.
        /// </summary>
        private bool _ownsAudioSlot;

        internal static NidhoggBindVfx Attach(Character target,float duration)
        {
            if(target==null)return null;
            var go=new GameObject("Nidhogg binding tendrils");
            go.transform.SetParent(target.transform,false);
            var vfx=go.AddComponent<NidhoggBindVfx>();
            vfx.Initialize(target,duration);
            return vfx;
        }

        private void Initialize(Character target,float duration)
        {
            // Duration is floored at 0.1 s, so a zero or negative value still shows briefly, and
            // the age/_duration division in LateUpdate never divides by zero.
            _target=target;_duration=Mathf.Max(.1f,duration);_startedAt=Time.time;
            _material=NidhoggVfx.CreateTendrilMaterial("Nidhogg binding");
            // Without a material the object is destroyed and no light, audio or tendrils are
            // created.
            if(_material==null){Destroy(gameObject);return;}
            // Intensity starts at zero and LateUpdate fades it in. The range is 4.2 times the
            // target radius, but never less than 2.8.
            _glow=gameObject.AddComponent<Light>();_glow.type=LightType.Point;_glow.color=new Color(.82f,.006f,.012f,1f);_glow.range=Mathf.Max(2.8f,target.GetRadius()*4.2f);_glow.shadows=LightShadows.None;_glow.intensity=0f;
            if(_activeAudioLoops<MaxBindAudio)
            {
                // The low three bits of the instance ID give a pitch from 0.94 to 1.01 (for
                // example, 5 gives 0.99). The low four bits give a phase from 0 to 4.65, so two
                // bound targets do not play in lockstep.
                float pitch=.94f+(target.GetInstanceID()&7)*.01f;
                float phase=(target.GetInstanceID()&15)*.31f;
                _holdAudio=Audio.WingAbilityAudio.PlayLoopOn(gameObject,HoldAudioClip,.15f,1.5f,17f,phase,pitch);
                if(_holdAudio!=null){_activeAudioLoops++;_ownsAudioSlot=true;}
            }
            for(int i=0;i<_tubes.Length;i++)
            {
                var go=new GameObject("Binding tendril "+i);go.transform.SetParent(transform,false);
                _tubes[i]=go.AddComponent<NidhoggTubeRenderer>();
                _points[i]=new Vector3[10];
                _tubes[i].Initialize(_material,_points[i].Length,10);
                var clot=GameObject.CreatePrimitive(PrimitiveType.Sphere);clot.name="Living clot "+i;clot.transform.SetParent(transform,false);
                // The collider is removed so the clot spheres are purely visual.
                var col=clot.GetComponent<Collider>();if(col)Destroy(col);
                var rend=clot.GetComponent<Renderer>();if(rend){rend.sharedMaterial=_material;rend.shadowCastingMode=ShadowCastingMode.On;}
                // Clots stay invisible at zero scale until the first LateUpdate sizes them.
                _clots[i]=clot.transform;_clots[i].localScale=Vector3.zero;
            }
        }

        private void LateUpdate()
        {
            if(_target==null||Time.time-_startedAt>=_duration){Destroy(gameObject);return;}
            float age=Time.time-_startedAt;float life=Mathf.Clamp01(age/_duration);
            // appear ramps from 0 to 1 over the first 0.28 s. doneFade holds at 1 until 84% of the
            // lifetime and then eases to 0. For example, with a 5 s duration at age 4.6 s, life is
            // 0.92, InverseLerp gives 0.5 and doneFade is 0.5.
            float appear=Mathf.SmoothStep(0f,1f,Mathf.Clamp01(age/.28f));
            float doneFade=life<.84f?1f:1f-Mathf.SmoothStep(0f,1f,Mathf.InverseLerp(.84f,1f,life));
            float intensity=appear*doneFade;
            // The sine makes the light flicker between 0.58 and 1.22 times the current intensity.
            if(_glow!=null)_glow.intensity=intensity*(.9f+.32f*Mathf.Sin(age*13f));
            float radius=Mathf.Max(.4f,_target.GetRadius()*1.4f);
            float bodyHeight=Mathf.Max(1.2f,_target.GetTopPoint().y-_target.transform.position.y);
            for(int t=0;t<_tubes.Length;t++)
            {
                // Tubes are spaced evenly, 40 degrees apart, plus a slow sway of up to 0.24 rad.
                float angle=t/(float)_tubes.Length*Mathf.PI*2f+Mathf.Sin(age*(1.7f+t*.035f)+t*1.93f)*.24f;
                var pts=_points[t];
                for(int i=0;i<pts.Length;i++)
                {
                    // p runs from 0 at the feet to 1 at the top. Each tube twists about 1.82 rad
                    // over its length, and the ring narrows to 44% of the radius at the top.
                    float p=i/(float)(pts.Length-1);
                    float wound=angle+p*(1.82f+Mathf.Sin(age*3.1f+t)*.32f)+Mathf.Sin(age*6.2f+t*1.41f+i*.78f)*.22f+Mathf.Sin(age*2.25f-t+i*.39f)*.09f;
                    float breathing=.88f+.12f*Mathf.Sin(age*4.8f+t*.84f+i*.31f);
                    // Multiplying by intensity makes the tendrils grow out of the centre and
                    // collapse back into it during the fades.
                    float ring=radius*(1f-p*.56f)*intensity*breathing;
                    // Points climb to 82% of the body height, with a vertical ripple that grows
                    // toward the top.
                    pts[i]=_target.transform.position+new Vector3(Mathf.Cos(wound)*ring,.04f+bodyHeight*p*.82f+Mathf.Sin(age*7.2f+i*1.16f+t)*(.045f+p*.075f)*intensity,Mathf.Sin(wound)*ring);
                }
                // t%3 cycles the base thickness through 0.082, 0.098 and 0.114.
                float tubeRadius=(.082f+(t%3)*.016f)*intensity;
                _tubes[t].UpdateTube(pts,tubeRadius,age*13.5f+t*.91f);
                var clot=_clots[t];
                // Each clot runs base to top and wraps, once about every 1.32 s (1/0.76), with the
                // start staggered per tube.
                if(clot!=null){float ct=Mathf.Repeat(age*.76f+t*.137f,1f);clot.position=Sample(pts,ct);float s=.145f+.05f*Mathf.Sin(age*14f+t);clot.localScale=Vector3.one*s*intensity;}
            }
        }

        /// <summary>
        /// Maps t from 0 to 1 onto the polyline. With 10 points, t=0.5 gives p=4.5, which lands
        /// halfway between points 4 and 5. Clamping i to Length-2 keeps i+1 in range, so t=1
        /// returns the last point; at least two points are needed.
        /// </summary>
        private static Vector3 Sample(Vector3[] points,float t)
        {float p=Mathf.Clamp01(t)*(points.Length-1);int i=Mathf.Clamp(Mathf.FloorToInt(p),0,points.Length-2);return Vector3.Lerp(points[i],points[i+1],p-i);}

        internal void StopNow(){if(this!=null)Destroy(gameObject);}
        /// <summary>
        /// The Max guard keeps the shared counter from going below zero.
        /// </summary>
        private void OnDestroy(){if(_ownsAudioSlot){_ownsAudioSlot=false;_activeAudioLoops=Mathf.Max(0,_activeAudioLoops-1);}if(_material)Destroy(_material);}
    }
}
