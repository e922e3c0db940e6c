/*
 * Draws the effects for a cast that has a duration and a separate impact time. StartCast adds or
 * reuses a vein effect on the wing visual, plays a charge sound at the owner, spawns a body
 * conduit under the owner, and spawns a ground pulse with the time left until impact. The vein
 * effect finds a large two-branch bone hierarchy on the wing. It draws the longest root-to-leaf
 * chains as lines that grow outward, with a clot travelling along each one. The conduit draws six
 * tubes from the wing roots through the chest to the hand, and around impact it sweeps them out to
 * a ground point in front of the owner. Both components take an elapsed time so that a cast can
 * start partway through, and both create their own material and destroy it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace WingsOfTheForgottenGods.Visuals
{
    internal static class NidhoggVfx
    {
        private const string ChargeAudioClip = "nidhogg_tentacle_charge";

        /// <summary>
        /// The wing and owner parts are guarded separately. A null wing visual still gets the
        /// audio, conduit and pulse, and a null owner still gets the veins.
        /// </summary>
        internal static void StartCast(GameObject wingVisual, Transform owner, float duration, float impactDelay, float elapsed)
        {
            if (wingVisual != null)
            {
                var veins = wingVisual.GetComponent<NidhoggWingVeinVfx>();
                // An existing vein component is reused, and Begin clears its old lines first, so a
                // repeated cast restarts the effect instead of stacking a second copy.
                if (veins == null) veins = wingVisual.AddComponent<NidhoggWingVeinVfx>();
                veins.Begin(duration, elapsed);
            }
            if (owner != null)
            {
                WingsOfTheForgottenGods.Audio.WingAbilityAudio.PlayAt(ChargeAudioClip, owner.position, 0.5f, 2.5f, 24f, elapsed, 0.96f);
                NidhoggCastConduitVfx.Spawn(wingVisual, owner, duration, impactDelay, elapsed);
                // The pulse gets the time left until impact, floored at zero. For example,
                // impactDelay 0.9 with elapsed 0.4 gives 0.5, and elapsed 1.2 gives 0.
                NidhoggGroundPulseVfx.Spawn(owner, Mathf.Max(0f, impactDelay - elapsed));
            }
        }

        /// <summary>
        /// Each Create*Material call returns a new Material that the caller owns and must destroy,
        /// or null when none of the shaders in its fallback list is found.
        /// </summary>
        internal static Material CreateMaterial(string name)
        {
            var shader = Shader.Find("Sprites/Default") ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended") ?? Shader.Find("UI/Default");
            if (shader == null) return null;
            var material = new Material(shader) { name = name };
            // The HasProperty checks let whichever fallback shader was found be used without
            // touching properties it lacks.
            if (material.HasProperty("_Color")) material.SetColor("_Color", new Color(0.52f, 0.006f, 0.012f, 0.94f));
            return material;
        }

        /// <summary>
        /// Builds a dark lit material with a crimson emission for the conduit tubes and spheres.
        /// Both _Color and _BaseColor are set so that shaders using either name get the dark tint.
        /// </summary>
        internal static Material CreateTendrilMaterial(string name)
        {
            var shader = Shader.Find("Standard") ?? Shader.Find("Sprites/Default") ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended");
            if (shader == null) return null;
            var material = new Material(shader) { name = name };
            var dark = new Color(0.028f, 0.001f, 0.002f, 1f);
            if (material.HasProperty("_Color")) material.SetColor("_Color", dark);
            if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", dark);
            // The emission colour only shows once the _EMISSION keyword is on, so the keyword is
            // enabled alongside it.
            if (material.HasProperty("_EmissionColor")) { material.EnableKeyword("_EMISSION"); material.SetColor("_EmissionColor", new Color(0.38f, 0.008f, 0.014f, 1f)); }
            if (material.HasProperty("_Metallic")) material.SetFloat("_Metallic", 0.08f);
            if (material.HasProperty("_Glossiness")) material.SetFloat("_Glossiness", 0.68f);
            return material;
        }

        internal static Material CreateCrimsonLineMaterial(string name)
        {
            var shader = Shader.Find("Sprites/Default") ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended") ?? Shader.Find("UI/Default");
            if (shader == null) return null;
            var material = new Material(shader) { name = name };
            if (material.HasProperty("_Color")) material.SetColor("_Color", new Color(0.48f, 0.012f, 0.018f, 0.95f));
            return material;
        }

        /// <summary>
        /// Lines use world space, so each frame the positions are written as raw bone positions.
        /// Parenting only means the line objects are destroyed along with their parent. The colours
        /// set here are defaults that the vein effect overwrites every frame.
        /// </summary>
        internal static LineRenderer CreateLine(Transform parent, string name, Material material, float width)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var line = go.AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.sharedMaterial = material;
            line.widthMultiplier = width;
            line.numCapVertices = 5;
            line.numCornerVertices = 3;
            line.shadowCastingMode = ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.startColor = new Color(0.62f, 0.008f, 0.014f, 0.94f);
            line.endColor = new Color(0.025f, 0f, 0.002f, 0.82f);
            return line;
        }
    }

    internal sealed class NidhoggWingVeinVfx : MonoBehaviour
    {
        /// <summary>
        /// Holds one chain of bones from the skeleton root to a leaf, its growing vein line and its
        /// short clot segment. Positions is a buffer the length of the chain that is reused every
        /// frame.
        /// </summary>
        private sealed class VeinPath
        {
            internal readonly Transform[] Bones;
            internal readonly Vector3[] Positions;
            internal readonly LineRenderer Vein;
            internal readonly LineRenderer Clot;
            /// <summary>
            /// Phase is a per-path offset of index × 0.73. It shifts the wobble wave and how far
            /// the clot lags behind the growth.
            /// </summary>
            internal readonly float Phase;

            internal VeinPath(Transform[] bones, LineRenderer vein, LineRenderer clot, float phase)
            {
                Bones = bones;
                Positions = new Vector3[bones.Length];
                Vein = vein;
                Clot = clot;
                Phase = phase;
            }
        }

        private readonly List<VeinPath> _paths = new List<VeinPath>(12);
        private Material _material;
        /// <summary>
        /// Backdated start time; age is Time.time minus this value.
        /// </summary>
        private float _startedAt;
        /// <summary>
        /// Zero means the component is idle: LateUpdate does nothing, and Clear resets the value to
        /// zero.
        /// </summary>
        private float _duration;

        internal void Begin(float duration, float elapsed)
        {
            Clear();
            _duration = Mathf.Max(0.1f, duration);
            // The start is backdated by the clamped elapsed time. For example, duration 2 with
            // elapsed 0.5 gives age 0.5 on the first frame. An elapsed time past the duration ends
            // the effect on its next update.
            _startedAt = Time.time - Mathf.Clamp(elapsed, 0f, _duration);
            _material = NidhoggVfx.CreateMaterial("Nidhogg living veins");
            if (_material == null) return;
            var root = FindSkeletonRoot();
            if (root == null) return;

            var leaves = new List<Transform[]>(12);
            var working = new List<Transform>(32) { root };
            CollectLeafPaths(root, working, leaves);
            // Sorts by world length, longest first, so the at most ten chains kept below are the
            // longest ones.
            leaves.Sort((left, right) => PathLength(right).CompareTo(PathLength(left)));
            // Widths vary by index: veins cycle through 0.025, 0.031 and 0.037, and clots
            // alternate between 0.095 and 0.12.
            for (int pathCount = Mathf.Min(10, leaves.Count), i = 0; i < pathCount; i++)
            {
                LineRenderer vein = NidhoggVfx.CreateLine(transform, "Nidhogg vein " + i, _material, 0.025f + (i % 3) * 0.006f);
                LineRenderer clot = NidhoggVfx.CreateLine(transform, "Nidhogg clot " + i, _material, 0.095f + (i % 2) * 0.025f);
                // The clot is a two-point segment whose ends UpdatePath places each frame.
                clot.positionCount = 2;
                _paths.Add(new VeinPath(leaves[i], vein, clot, i * 0.73f));
            }
        }

        void LateUpdate()
        {
            if (_duration <= 0f) return;
            float age = Time.time - _startedAt;
            if (age >= _duration)
            {
                Clear();
                Destroy(this);
                return;
            }
            float progress = Mathf.Clamp01(age / _duration);
            // Growth eases to 1 at 72% of the duration. Alpha holds at 1 until 76%, then falls
            // linearly to 0 at the end. For example, progress 0.36 gives growth 0.5, and progress
            // 0.88 gives alpha 0.5.
            float growth = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(progress / 0.72f));
            float alpha = progress < 0.76f ? 1f : 1f - Mathf.InverseLerp(0.76f, 1f, progress);
            for (int i = 0; i < _paths.Count; i++) UpdatePath(_paths[i], growth, alpha, age);
        }

        /// <summary>
        /// Growth is mapped onto bone indices. Bones up to the one given by completed keep their
        /// own positions, and every later point collapses onto the interpolated tip. The line
        /// therefore appears to grow while keeping a fixed point count.
        /// </summary>
        private void UpdatePath(VeinPath path, float growth, float alpha, float age)
        {
            int count = path.Bones.Length;
            if (count < 2) return;
            // For example, 5 bones at growth 0.6 give cursor 2.4, so completed is 2 and fraction
            // is 0.4. The tip then lies 40% of the way from bone 2 to bone 3.
            float cursor = growth * (count - 1);
            int completed = Mathf.Clamp(Mathf.FloorToInt(cursor), 0, count - 1);
            float fraction = cursor - completed;
            Vector3 tip = path.Bones[completed].position;
            if (completed + 1 < count) tip = Vector3.Lerp(tip, path.Bones[completed + 1].position, fraction);
            for (int i = 0; i < count; i++)
            {
                Vector3 center = i <= completed ? path.Bones[i].position : tip;
                // The tangent points toward the next bone, or back from the previous one at the
                // last point. Since count is at least 2, i - 1 exists there.
                Vector3 tangent = i + 1 < count
                    ? path.Bones[i + 1].position - center
                    : center - path.Bones[i - 1].position;
                Vector3 side = Vector3.Cross(tangent, Vector3.up);
                // Collapsed or vertical tangents make the cross product with world up nearly zero,
                // so the component's right axis is used as the wobble direction instead.
                if (side.sqrMagnitude < 0.0001f) side = transform.right; else side.Normalize();
                // Wobbles each point sideways by up to 0.018 units. The phase is shifted along the
                // chain and per path.
                float pulse = Mathf.Sin(age * 15f + i * 1.17f + path.Phase) * 0.018f;
                path.Positions[i] = center + side * pulse;
            }
            path.Vein.positionCount = count;
            path.Vein.SetPositions(path.Positions);
            Color veinStart = new Color(0.68f, 0.006f, 0.012f, 0.94f * alpha);
            Color veinEnd = new Color(0.025f, 0f, 0.002f, 0.84f * alpha);
            path.Vein.startColor = veinStart;
            path.Vein.endColor = veinEnd;

            // The clot runs slightly ahead of the growth, minus a lag of Phase mod 0.31. For
            // example, path 1 has Phase 0.73 and a lag of 0.11, so at growth 0.5 its clot sits at
            // 0.44 along the chain.
            float apexTravel = Mathf.Clamp01(growth * 1.1f - path.Phase % 0.31f);
            Vector3 clotStart = Sample(path.Bones, apexTravel);
            Vector3 clotFinish = Sample(path.Bones, Mathf.Min(1f, apexTravel + 0.012f));
            path.Clot.SetPosition(0, clotStart);
            path.Clot.SetPosition(1, clotFinish);
            // Sine over 0..π fades the clot in at the root and out at the leaf, peaking halfway
            // along.
            float clotAlpha = alpha * Mathf.Sin(apexTravel * Mathf.PI);
            Color clot = new Color(0.92f, 0.012f, 0.018f, Mathf.Clamp01(clotAlpha));
            path.Clot.startColor = clot;
            path.Clot.endColor = clot;
        }

        /// <summary>
        /// Returns the first transform, including this object and inactive children, that has
        /// exactly two children and more than 100 transforms in its subtree. If none matches it
        /// returns null, and the effect then has no paths.
        /// </summary>
        private Transform FindSkeletonRoot()
        {
            foreach (var candidate in GetComponentsInChildren<Transform>(true))
                if (candidate.childCount == 2 && CountDescendants(candidate) > 100) return candidate;
            return null;
        }

        /// <summary>
        /// Counts the root itself, so a root with two leaf children returns 3.
        /// </summary>
        private static int CountDescendants(Transform root)
        {
            int count = 1;
            for (int i = 0; i < root.childCount; i++) count += CountDescendants(root.GetChild(i));
            return count;
        }

        /// <summary>
        /// Walks the hierarchy depth-first while working holds the chain from the skeleton root to
        /// current. Each leaf copies that chain into output. Removing the child after the recursion
        /// restores working before the next sibling is visited.
        /// </summary>
        private static void CollectLeafPaths(Transform current, List<Transform> working, List<Transform[]> output)
        {
            if (current.childCount == 0)
            {
                output.Add(working.ToArray());
                return;
            }
            for (int i = 0; i < current.childCount; i++)
            {
                Transform child = current.GetChild(i);
                working.Add(child);
                CollectLeafPaths(child, working, output);
                working.RemoveAt(working.Count - 1);
            }
        }

        private static float PathLength(Transform[] path)
        {
            float result = 0f;
            for (int i = 1; i < path.Length; i++) result += Vector3.Distance(path[i - 1].position, path[i].position);
            return result;
        }

        /// <summary>
        /// Spreads t evenly over bone indices rather than over distance. The index is capped at
        /// Length - 2, so t = 1 lands exactly on the last bone.
        /// </summary>
        private static Vector3 Sample(Transform[] path, float t)
        {
            if (path.Length == 0) return Vector3.zero;
            if (path.Length == 1) return path[0].position;
            float cursor = Mathf.Clamp01(t) * (path.Length - 1);
            int index = Mathf.Clamp(Mathf.FloorToInt(cursor), 0, path.Length - 2);
            return Vector3.Lerp(path[index].position, path[index + 1].position, cursor - index);
        }

        /// <summary>
        /// Destroys the line objects and the material, then zeroes _duration to put the component
        /// back to idle.
        /// </summary>
        private void Clear()
        {
            for (int i = 0; i < _paths.Count; i++)
            {
                if (_paths[i].Vein != null) Destroy(_paths[i].Vein.gameObject);
                if (_paths[i].Clot != null) Destroy(_paths[i].Clot.gameObject);
            }
            _paths.Clear();
            if (_material != null) Destroy(_material);
            _material = null;
            _duration = 0f;
        }

        private void OnDestroy()
        {
            // A cast cut short by destroy frees its material here.
            if (_material != null) Destroy(_material);
        }
    }

    /// <summary>
    /// Runs on its own child object of the owner. It rebuilds the tube shapes from the current bone
    /// positions every frame and destroys that object when the duration ends or the owner is gone.
    /// </summary>
    internal sealed class NidhoggCastConduitVfx : MonoBehaviour
    {
        private const int TubeCount = 6;
        private const int PointCount = 10;

        private Transform _owner;
        private Transform _leftWing;
        private Transform _rightWing;
        private Transform _chest;
        private Transform _rightHand;
        private readonly NidhoggTubeRenderer[] _tubes = new NidhoggTubeRenderer[TubeCount];
        private readonly Vector3[][] _points = new Vector3[TubeCount][];
        private readonly Transform[] _clots = new Transform[TubeCount];
        private Material _material;
        private Light _glow;
        private float _startedAt;
        private float _duration;
        private float _impactDelay;
        /// <summary>
        /// The target of the last tube section. It follows the owner early in the cast and then
        /// stays fixed.
        /// </summary>
        private Vector3 _groundPoint;

        internal static void Spawn(GameObject wingVisual, Transform owner, float duration, float impactDelay, float elapsed)
        {
            if (owner == null) return;
            var go = new GameObject("Nidhogg body conduit");
            go.transform.SetParent(owner, false);
            go.AddComponent<NidhoggCastConduitVfx>().Initialize(wingVisual, owner, duration, impactDelay, elapsed);
        }

        private void Initialize(GameObject wingVisual, Transform owner, float duration, float impactDelay, float elapsed)
        {
            _owner = owner;
            _duration = Mathf.Max(0.1f, duration);
            // The impact time is clamped into the range 0.1 to duration.
            _impactDelay = Mathf.Clamp(impactDelay, 0.1f, _duration);
            _startedAt = Time.time - Mathf.Clamp(elapsed, 0f, _duration);
            // ResolveWingRoots reads _owner, so _owner must be assigned before this call.
            ResolveWingRoots(wingVisual);
            ResolveHumanBones(owner);
            _groundPoint = owner.position + owner.forward * 0.42f + owner.up * 0.035f;
            _material = NidhoggVfx.CreateTendrilMaterial("Nidhogg body conduit");
            if (_material == null) { Destroy(gameObject); return; }

            for (int i = 0; i < TubeCount; i++)
            {
                var go = new GameObject("Body conduit " + i);
                go.transform.SetParent(transform, false);
                _tubes[i] = go.AddComponent<NidhoggTubeRenderer>();
                _points[i] = new Vector3[PointCount];
                _tubes[i].Initialize(_material, PointCount, 9);
                GameObject clot = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                clot.name = "Body conduit clot " + i;
                clot.transform.SetParent(transform, false);
                Collider collider = clot.GetComponent<Collider>();
                // The collider is removed so the decorative sphere takes no part in physics.
                if (collider != null) Destroy(collider);
                Renderer renderer = clot.GetComponent<Renderer>();
                if (renderer != null) { renderer.sharedMaterial = _material; renderer.shadowCastingMode = ShadowCastingMode.On; }
                _clots[i] = clot.transform;
                // Spheres start at zero scale, so they stay hidden until LateUpdate sizes them.
                _clots[i].localScale = Vector3.zero;
            }
            var glow = new GameObject("Nidhogg conduit glow");
            glow.transform.SetParent(transform, false);
            _glow = glow.AddComponent<Light>();
            _glow.type = LightType.Point;
            _glow.color = new Color(0.78f, 0.008f, 0.012f, 1f);
            _glow.range = 4.2f;
            _glow.shadows = LightShadows.None;
            _glow.intensity = 0f;
        }

        void LateUpdate()
        {
            float age = Time.time - _startedAt;
            // Destroying the object also removes the tubes, spheres and light parented under it.
            // OnDestroy then frees the material.
            if (_owner == null || age >= _duration) { Destroy(gameObject); return; }

            Vector3 up = _owner.up;
            Vector3 right = _owner.right;
            Vector3 forward = _owner.forward;
            // Without humanoid bones, the chest and hand are estimated from fixed offsets on the
            // owner.
            Vector3 chest = _chest != null ? _chest.position : _owner.position + up * 1.28f;
            Vector3 hand = _rightHand != null ? _rightHand.position : _owner.position + forward * 0.48f + up * 0.20f + right * 0.22f;
            // The ground point tracks the owner until 45% of the impact delay, then stays where it
            // was.
            if (age < _impactDelay * 0.45f) _groundPoint = _owner.position + forward * 0.42f + up * 0.035f;

            // Channel eases from 0 to 1 by 82% of the impact delay. Sweep eases from 0 to 1
            // between 0.10 before and 0.12 after impact. Fade holds at 1 until 0.28 after impact,
            // then eases to 0 at the end. With impactDelay 1 and duration 2, channel is 0.5 at age
            // 0.41, and fade is 0.5 at age 1.64.
            float channel = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / Mathf.Max(0.1f, _impactDelay * 0.82f)));
            float sweep = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(_impactDelay - 0.10f, _impactDelay + 0.12f, age));
            float fade = age <= _impactDelay + 0.28f
                ? 1f
                : 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(_impactDelay + 0.28f, _duration, age));
            float fullGrowth = channel * fade;

            for (int conduit = 0; conduit < TubeCount; conduit++)
            {
                // Even tubes go to the left wing and odd tubes to the right, giving three per
                // side.
                float side = conduit % 2 == 0 ? -1f : 1f;
                Transform wingRoot = side < 0f ? _leftWing : _rightWing;
                Vector3 wingPoint = wingRoot != null
                    ? wingRoot.position
                    : chest - forward * 0.28f + right * side * 0.62f;
                float offset = conduit * 1.37f;
                Vector3[] points = _points[conduit];
                for (int index = 0; index < PointCount; index++)
                {
                    // With 10 points the fractions are multiples of 1/9. Points 0 to 3 run from
                    // the wing to the chest, bowed backward by a sine arc. Points 4 to 6 run from
                    // the chest to the hand, and points 7 to 9 form the ground section.
                    float fraction = index / (float)(PointCount - 1);
                    Vector3 point;
                    if (fraction < 0.43f)
                    {
                        float local = fraction / 0.43f;
                        point = Vector3.Lerp(wingPoint, chest, local);
                        point -= forward * Mathf.Sin(local * Mathf.PI) * (0.18f + conduit * 0.008f);
                    }
                    else if (fraction < 0.76f)
                    {
                        float local = (fraction - 0.43f) / 0.33f;
                        point = Vector3.Lerp(chest, hand, local);
                    }
                    else
                    {
                        float local = (fraction - 0.76f) / 0.24f;
                        Vector3 reachedPathPoint = Vector3.Lerp(hand, _groundPoint, local);
                        // Before the sweep, the ground-section points all sit at the hand. The
                        // sweep stretches them out along the segment from the hand to the ground
                        // point.
                        point = Vector3.Lerp(hand, reachedPathPoint, sweep);
                    }
                    // The waves scale with fullGrowth, so collapsed tubes stay still.
                    float waveRight = Mathf.Sin(age * 15f + index * 1.21f + offset) * 0.025f * fullGrowth;
                    float waveUp = Mathf.Sin(age * 7.4f + index * 0.83f - offset) * 0.018f * fullGrowth;
                    points[index] = point + right * waveRight + up * waveUp;
                }
                float pulse = 0.78f + 0.22f * Mathf.Sin(age * 18f + offset);
                // The radius is 0.034 + 0.008 × (conduit % 3), scaled by growth and by a pulse
                // between 0.56 and 1.0.
                _tubes[conduit].UpdateTube(points, (0.034f + conduit % 3 * 0.008f) * fullGrowth * pulse, age * 15f + offset);
                Transform clot = _clots[conduit];
                if (clot != null)
                {
                    // Clots move ahead of channel with a stagger of 0.035 per tube. Once sweep
                    // passes 0.05 they are pulled toward the tube end and reach it when sweep is
                    // 1.
                    float travel = Mathf.Clamp01(channel * 1.18f - conduit * 0.035f);
                    if (sweep > 0.05f) travel = Mathf.Lerp(travel, 1f, sweep);
                    clot.position = Sample(points, travel);
                    float size = (0.10f + conduit % 2 * 0.025f) * fullGrowth * pulse;
                    clot.localScale = Vector3.one * size;
                }
            }
            // During the sweep the light moves from the chest up to 65% of the way toward the
            // hand.
            _glow.transform.position = Vector3.Lerp(chest, hand, sweep * 0.65f);
            _glow.intensity = fullGrowth * (1.05f + 0.40f * Mathf.Sin(age * 17f));
        }

        /// <summary>
        /// Uses the same skeleton test as the vein effect. Its two children are ordered by their
        /// offset along the owner's right axis, and the smaller one becomes the left wing. Both
        /// roots stay null without a wing visual or a matching skeleton, and LateUpdate then uses
        /// its fallback points.
        /// </summary>
        private void ResolveWingRoots(GameObject wingVisual)
        {
            if (wingVisual == null) return;
            Transform[] all = wingVisual.GetComponentsInChildren<Transform>(true);
            Transform skeleton = null;
            for (int index = 0; index < all.Length; index++)
            {
                Transform candidate = all[index];
                if (candidate.childCount == 2 && CountDescendants(candidate) > 100) { skeleton = candidate; break; }
            }
            if (skeleton == null) return;
            Transform first = skeleton.GetChild(0);
            Transform second = skeleton.GetChild(1);
            float firstSide = Vector3.Dot(first.position - _owner.position, _owner.right);
            float secondSide = Vector3.Dot(second.position - _owner.position, _owner.right);
            if (firstSide <= secondSide) { _leftWing = first; _rightWing = second; }
            else { _leftWing = second; _rightWing = first; }
        }

        /// <summary>
        /// Only the first humanoid Animator is used. The spine stands in for the chest when no
        /// chest bone is returned. Without a humanoid Animator, both bones stay null.
        /// </summary>
        private void ResolveHumanBones(Transform owner)
        {
            foreach (var animator in owner.GetComponentsInChildren<Animator>(true))
            {
                if (animator == null || !animator.isHuman) continue;
                _chest = animator.GetBoneTransform(HumanBodyBones.Chest) ?? animator.GetBoneTransform(HumanBodyBones.Spine);
                _rightHand = animator.GetBoneTransform(HumanBodyBones.RightHand);
                return;
            }
        }

        private static int CountDescendants(Transform root)
        {
            int count = 1;
            for (int i = 0; i < root.childCount; i++) count += CountDescendants(root.GetChild(i));
            return count;
        }

        /// <summary>
        /// Same index-based interpolation as the vein Sample, here over the tube's ten computed
        /// points.
        /// </summary>
        private static Vector3 Sample(Vector3[] points, float t)
        {
            float position = Mathf.Clamp01(t) * (points.Length - 1);
            int index = Mathf.Clamp(Mathf.FloorToInt(position), 0, points.Length - 2);
            return Vector3.Lerp(points[index], points[index + 1], position - index);
        }

        private void OnDestroy()
        {
            if (_material != null) Destroy(_material);
        }
    }
}
