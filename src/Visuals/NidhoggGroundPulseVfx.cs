/*
 * Plays a one-shot ground burst. After an optional delay, a pair of wobbling ring lines and twelve
 * tendrils spread out to Radius from a point fixed at activation, with sliding clots, a point
 * light, an erupt sound and a camera shake. Spawn creates an unparented object. Initialize builds
 * the materials, lines, light and tube meshes and hides them at alpha zero. Update waits until the
 * activation time, then drives the ring, tendrils and colours from one eased wave value and one
 * alpha. It destroys the object once WaveDuration plus FadeDuration has passed. This object owns
 * both materials, and OnDestroy releases them.
 */
using UnityEngine;

using UnityEngine.Rendering;

namespace WingsOfTheForgottenGods.Visuals
{
    internal sealed class NidhoggGroundPulseVfx : MonoBehaviour
    {
        private const float WaveDuration=0.62f, FadeDuration=0.8f, Radius=20f;
        /// <summary>
        /// A _startedAt of -1 means the pulse has not activated yet; Update replaces it on the
        /// first active frame.
        /// </summary>
        private Transform _follow; private float _activateAt,_startedAt=-1f; private Material _ringMaterial,_tendrilMaterial;
        private readonly NidhoggTubeRenderer[] _tendrils=new NidhoggTubeRenderer[12]; private readonly Transform[] _clots=new Transform[12];
        /// <summary>
        /// The ring has 65 points with loop enabled, and the first and last points sit at angles 0
        /// and 2π.
        /// </summary>
        private LineRenderer _ring,_ringGlow; private Light _impactGlow; private readonly Vector3[] _ringPoints=new Vector3[65];
        private readonly Vector3[][] _tendrilPoints=new Vector3[12][]; private Vector3 _origin;
        private const string EruptAudioClip="nidhogg_tentacle_erupt";
        /// <summary>
        /// The object is not parented to follow, so the burst stays where it erupted.
        /// </summary>
        internal static void Spawn(Transform follow,float delay){var go=new GameObject("Nidhogg ground pulse");var vfx=go.AddComponent<NidhoggGroundPulseVfx>();vfx.Initialize(follow,delay);}
        private void Initialize(Transform follow,float delay)
        {
            // A negative delay is treated as zero.
            _follow=follow;_activateAt=Time.time+Mathf.Max(0f,delay);_ringMaterial=NidhoggVfx.CreateCrimsonLineMaterial("Nidhogg crimson ground ring");_tendrilMaterial=NidhoggVfx.CreateTendrilMaterial("Nidhogg ground tendrils");
            // If either material is missing, the object is destroyed before any lines, light or
            // tendrils exist.
            if(!_ringMaterial||!_tendrilMaterial){Destroy(gameObject);return;}
            _ring=NidhoggVfx.CreateLine(transform,"Dark binding wave",_ringMaterial,0.14f);_ring.loop=true;_ring.positionCount=_ringPoints.Length;
            _ringGlow=NidhoggVfx.CreateLine(transform,"Crimson binding wave glow",_ringMaterial,0.46f);_ringGlow.loop=true;_ringGlow.positionCount=_ringPoints.Length;
            _impactGlow=gameObject.AddComponent<Light>();_impactGlow.type=LightType.Point;_impactGlow.color=new Color(.85f,.008f,.012f,1f);_impactGlow.range=7.5f;_impactGlow.shadows=LightShadows.None;_impactGlow.intensity=0f;
            for(int i=0;i<_tendrils.Length;i++){var go=new GameObject("Ground tendril "+i);go.transform.SetParent(transform,false);_tendrils[i]=go.AddComponent<NidhoggTubeRenderer>();_tendrilPoints[i]=new Vector3[10];_tendrils[i].Initialize(_tendrilMaterial,_tendrilPoints[i].Length,8);var clot=GameObject.CreatePrimitive(PrimitiveType.Sphere);clot.name="Ground clot "+i;clot.transform.SetParent(transform,false);var col=clot.GetComponent<Collider>();if(col)Object.Destroy(col);var rend=clot.GetComponent<Renderer>();if(rend){rend.sharedMaterial=_tendrilMaterial;rend.shadowCastingMode=ShadowCastingMode.On;}_clots[i]=clot.transform;_clots[i].localScale=Vector3.zero;}
            // Hides the rings during the delay; the clots are already at zero scale.
            SetAlpha(0f);
        }
        private void Update()
        {
            if(Time.time<_activateAt)return;
            // The origin is read from follow once, at activation, and raised 0.08 above it. Later
            // movement of follow is ignored. If follow is null, the spawn position is used.
            if(_startedAt<0f){_startedAt=Time.time;_origin=_follow!=null?_follow.position:transform.position;_origin.y+=0.08f;transform.position=_origin;
                Audio.WingAbilityAudio.PlayAt(EruptAudioClip,_origin,.7f,3f,28f,0f,.94f);
                if(GameCamera.instance!=null)GameCamera.instance.AddShake(_origin,26f,1.15f,false);}
            // The total lifetime after activation is 1.42 s.
            float age=Time.time-_startedAt;if(age>=WaveDuration+FadeDuration){Destroy(gameObject);return;}
            // eased goes from 0 to 1 across the 0.62 s wave. alpha stays at 1 during the wave,
            // then falls linearly over 0.8 s, and is multiplied by a 0.12 s fade-in. For example,
            // age 1.02 gives InverseLerp 0.5, so alpha is 0.5.
            float eased=Mathf.SmoothStep(0f,1f,Mathf.Clamp01(age/WaveDuration));float alpha=age<=WaveDuration?1f:1f-Mathf.InverseLerp(WaveDuration,WaveDuration+FadeDuration,age);alpha*=Mathf.SmoothStep(0f,1f,Mathf.Clamp01(age/.12f));
            UpdateRing(eased,age);UpdateTendrils(eased,alpha,age);SetAlpha(alpha);if(_impactGlow!=null)_impactGlow.intensity=alpha*(1.3f+.45f*Mathf.Sin(age*17f));
        }
        private void UpdateRing(float wave,float age)
        {
            // The radius grows from 0.4 to Radius as the wave eases in. A seven-lobed wobble
            // widens from 0.05 to 0.38 as the ring expands. Both lines share the same points and
            // differ only in width and colour.
            float radius=Mathf.Lerp(.4f,Radius,wave);for(int i=0;i<_ringPoints.Length;i++){float a=i/(float)(_ringPoints.Length-1)*Mathf.PI*2f;float wobble=Mathf.Sin(a*7f+age*11f)*Mathf.Lerp(.05f,.38f,wave);float r=radius+wobble;_ringPoints[i]=_origin+new Vector3(Mathf.Cos(a)*r,Mathf.Sin(a*5f+age*8f)*.06f,Mathf.Sin(a)*r);}_ring.SetPositions(_ringPoints);_ringGlow.SetPositions(_ringPoints);
        }
        private void UpdateTendrils(float wave,float alpha,float age)
        {
            // Each tendril point lies at Radius*wave*tt, so the tips ride the ring edge, and the
            // bend grows toward the tip. A clot sits at wave*1.12 minus a stagger of (t%4)*0.028,
            // clamped to 1. For example, wave 0.5 with t=2 gives 0.504, and clots reach the tips
            // before the wave ends.
            for(int t=0;t<_tendrils.Length;t++){float angle=t/(float)_tendrils.Length*Mathf.PI*2f+Mathf.Sin(age*2.4f+t*1.71f)*.09f;var pts=_tendrilPoints[t];for(int i=0;i<pts.Length;i++){float tt=i/(float)(pts.Length-1);float dist=Radius*wave*tt;float bend=Mathf.Sin(age*(5f+t*.11f)+i*1.07f+t*1.33f)*(.05f+tt*.2f)+Mathf.Sin(age*2.1f+i*.51f-t)*.055f*tt;float a=angle+bend;pts[i]=_origin+new Vector3(Mathf.Cos(a)*dist,.025f+Mathf.Sin(i*1.42f+age*7.5f+t*.73f)*.075f*tt,Mathf.Sin(a)*dist);}float pulse=.82f+.18f*Mathf.Sin(age*10f+t*.91f);float radius=(.06f+(t%3)*.012f)*alpha*pulse;_tendrils[t].UpdateTube(pts,radius,age*13f+t*.77f);var clot=_clots[t];if(clot!=null){float tt=Mathf.Clamp01(wave*1.12f-(t%4)*.028f);clot.position=Sample(pts,tt);float scale=(.13f+.025f*Mathf.Sin(age*14f+t))*alpha;clot.localScale=Vector3.one*scale;}}
        }
        private static Vector3 Sample(Vector3[] points,float t){float p=Mathf.Clamp01(t)*(points.Length-1);int i=Mathf.Clamp(Mathf.FloorToInt(p),0,points.Length-2);return Vector3.Lerp(points[i],points[i+1],p-i);}
        /// <summary>
        /// The ring fades from a red start colour to a dark end colour. The wider glow line is
        /// brighter but capped at 0.24 alpha.
        /// </summary>
        private void SetAlpha(float alpha){Color c=new Color(.58f,.012f,.018f,.9f*alpha);Color end=new Color(.07f,.001f,.002f,.62f*alpha);if(_ring!=null){_ring.startColor=c;_ring.endColor=end;}if(_ringGlow!=null){Color g=new Color(1f,.006f,.012f,.24f*alpha);_ringGlow.startColor=g;_ringGlow.endColor=g;}}
        /// <summary>
        /// Only materials are freed here; each tube renderer destroys its own mesh.
        /// </summary>
        private void OnDestroy(){if(_ringMaterial)Destroy(_ringMaterial);if(_tendrilMaterial)Destroy(_tendrilMaterial);}
    }
}
