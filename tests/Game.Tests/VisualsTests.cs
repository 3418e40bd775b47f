/*
 * Exercises the game's visual, sensor, animation and material components against a scripted Unity
 * host. Each test builds objects with the small helpers below, advances time with Host.Frame or
 * Host.Run, then checks transforms, activation, animator parameters, materials or Host.log. The
 * constructor calls Host.Reset before every test, since xUnit creates a new instance per test.
 * Private fields are filled through reflection, and Loaded copies a prototype to reproduce scene
 * loading. The velocity checks expect 0.1 units per default frame to read as 6 units per second,
 * so one default frame is treated as 1/60 s.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class VisualsTests
{
    public VisualsTests() { Host.Reset(); }

    /// <summary>
    /// Passing false to SetParent keeps the new object's local values instead of its world values,
    /// so positions given to At are read relative to the parent.
    /// </summary>
    static GameObject Go(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    static Transform At(float x, float y, float z, Transform parent = null)
    {
        var t = Go("at", parent).transform;
        t.localPosition = new Vector3(x, y, z);
        return t;
    }

    // Built inactive so the fields are set before Awake/OnEnable, as a scene would have them.
    static T Make<T>(string name, Transform parent, System.Action<T> set) where T : Component
    {
        var go = Go(name, parent);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        set(c);
        go.SetActive(true);
        return c;
    }

    // A scene copy: Instantiate runs OnAfterDeserialize, as loading a scene does.
    static T Loaded<T>(T proto) where T : Component
    {
        proto.gameObject.SetActive(false);
        var c = Object.Instantiate(proto);
        c.gameObject.SetActive(true);
        return c;
    }

    /// <summary>
    /// Creates an object carrying a Pin with the given label; the label-based tests below find
    /// their output through this component.
    /// </summary>
    static GameObject Pinned(Label label, Transform parent) => Make<Pin>("pinned", parent, p => p.label = label).gameObject;

    /// <summary>
    /// Reaches public and private instance fields alike; a misspelt field name makes GetField
    /// return null and the call throw.
    /// </summary>
    static void Set(object o, string field, object v) =>
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, v);

    /// <summary>
    /// Compares by the distance between the two vectors, so every axis shares one tolerance.
    /// </summary>
    static void Near(Vector3 want, Vector3 got, float tol = 1e-3f) =>
        Assert.True((want - got).magnitude < tol, $"want {want} got {got.x},{got.y},{got.z}");

    /// <summary>
    /// Passes when any logged line starts with the kind prefix, such as "Warning: ", and contains
    /// the text anywhere.
    /// </summary>
    static void Logged(string kind, string text) => Assert.Contains(Host.log, l => l.StartsWith(kind) && l.Contains(text));

    static void Close(float want, float got, float tol = 1e-3f) => Assert.InRange(got, want - tol, want + tol);

    [Fact]
    public void AlignToMovement_FacesItsTravel()
    {
        // The first frame records the starting position, and the second frame sees the 0.1 step
        // along x, so forward turns to face right.
        var a = new GameObject("a").AddComponent<AlignToMovement>();
        Host.Frame();
        a.transform.position = new Vector3(0.1f, 0, 0);
        Host.Frame();
        Near(Vector3.right, a.transform.forward);
    }

    [Fact]
    public void AlignToMovement_SubtractsPinnedRootAndYawsWithLocalUp()
    {
        var label = ScriptableObject.CreateInstance<Label>();
        // The rider sits under a pinned root found through the label. The wheel has a parent and
        // uses its local up, and rootWheel uses localUp with no parent at all.
        var root = Pinned(label, null);
        var rider = Make<AlignToMovement>("rider", root.transform, a => a.rootParent = label);
        var wheel = Make<AlignToMovement>("wheel", Go("car").transform, a => a.localUp = true);
        var rootWheel = Make<AlignToMovement>("rootWheel", null, a => a.localUp = true);
        Host.Frame();
        // The root jumps 1 along x while the rider moves only 0.1 along z locally. Subtracting the
        // root's motion leaves a pure forward step, so the rider faces forward and not along x.
        root.transform.position = new Vector3(1, 0, 0);
        rider.transform.localPosition = new Vector3(0, 0, 0.1f);
        wheel.transform.localPosition = new Vector3(0.1f, 0, 0);
        rootWheel.transform.position = new Vector3(0.1f, 0, 0);
        Host.Frame();
        Near(Vector3.forward, rider.transform.forward);
        Near(Vector3.right, wheel.transform.forward);
        Near(Vector3.right, rootWheel.transform.forward);
    }

    [Fact]
    public void Facing_LookAtRotateToCameraForwardToUp()
    {
        var look = new GameObject("look").AddComponent<LookAt>();
        look.target = At(5, 0, 0);
        // The camera sits above and behind the origin, at (0,3,-4). The RotateToCamera object is
        // expected to face straight back, so the camera's height does not tilt it.
        At(0, 3, -4).gameObject.AddComponent<Camera>().tag = "MainCamera";
        var turn = new GameObject("turn").AddComponent<RotateToCamera>();
        var ftu = new GameObject("ftu").AddComponent<ForwardToUp>();
        ftu.basis = Go("basis").transform;
        ftu.up = Go("up").transform;
        // A -90 degree yaw turns the up transform's forward to point left. ForwardToUp is expected
        // to make that the object's up while its forward stays forward.
        ftu.up.rotation = Quaternion.Euler(0, -90, 0);
        Host.Frame();
        Near(Vector3.right, look.transform.forward);
        Near(Vector3.back, turn.transform.forward);
        Near(Vector3.forward, ftu.transform.forward);
        Near(Vector3.left, ftu.transform.up);
    }

    [Fact]
    public void Spinner_TurnsAndRestoresOnDisable()
    {
        var s = Make<Spinner>("s", null, x => { x.speed = 90; x.target = x.transform; });
        // At 90 degrees per second, one second turns forward into right. Disabling the spinner
        // puts the original rotation back straight away, with no extra frame.
        Host.Run(1f);
        Near(Vector3.right, s.transform.forward);
        s.enabled = false;
        Near(Vector3.forward, s.transform.forward);
    }

    [Fact]
    public void Pose_AppliedWhileEnabledAndRestored()
    {
        Random.InitState(7);
        var home = Go("home").transform;
        // The thing and the rider both start at the origin under home. The dest transform is 5
        // units up, and facing is turned a quarter turn so RotateTo has 90 degrees of yaw to
        // cover.
        Transform thing = At(0, 0, 0, home), rider = At(0, 0, 0, home), dest = At(0, 5, 0), turner = At(0, 0, 0), facing = At(0, 0, 0);
        facing.rotation = Quaternion.Euler(0, 90, 0);
        var pose = new GameObject("pose");
        pose.SetActive(false);
        var mv = pose.AddComponent<MoveTo>(); mv.target = thing; mv.newPos = new Vector3(1, 0, 0);
        var sc = pose.AddComponent<Scaler>(); sc.target = thing; sc.newScale = Vector3.one * 2;
        var sp = pose.AddComponent<SetParent>(); sp.target = rider; sp.parent = dest; sp.restoreOnDisable = true;
        // With a one-second linear curve, half a second of Host.Run reaches half of the 90 degree
        // turn, which gives the 45 degrees checked below.
        var rt = pose.AddComponent<RotateTo>(); rt.target = turner; rt.facing = facing; rt.duration = 1; rt.curve = AnimationCurve.Linear(0, 0, 1, 1);
        pose.AddComponent<RandomRotationOnEnable>();
        pose.SetActive(true, null);
        Host.Run(0.5f);
        Near(new Vector3(1, 0, 0), thing.localPosition);
        Near(Vector3.one * 2, thing.localScale);
        Assert.Same(dest, rider.parent);
        Close(45f, turner.eulerAngles.y, 0.1f);
        // RandomRotationOnEnable is only required to move the pose away from identity by more than
        // a degree; Random.InitState(7) makes the roll repeatable.
        Assert.True(Quaternion.Angle(Quaternion.identity, pose.transform.rotation) > 1f);
        // Switching the pose off must undo the move, the scale and the reparenting, and the rider
        // goes back under home because restoreOnDisable is set.
        pose.SetActive(false, null);
        Near(Vector3.zero, thing.localPosition);
        Near(Vector3.one, thing.localScale);
        Assert.Same(home, rider.parent);
    }

    [Fact]
    public void Pose_MoveToWithoutATargetMovesItselfAndCopiesWhatTheSourceFlagsAllow()
    {
        // With no target set, MoveTo moves its own transform as soon as Make activates it, and
        // disabling returns it to the origin.
        var self = Make<MoveTo>("self", null, m => m.newPos = new Vector3(1, 0, 0));
        Near(new Vector3(1, 0, 0), self.transform.position);
        self.enabled = false;
        Near(Vector3.zero, self.transform.position);

        var source = At(0, 5, 0);
        source.rotation = Quaternion.Euler(0, 90, 0);
        var thing = At(0, 0, 0);
        // With sourceRotation off, only the source's position is copied. The thing goes to (0,5,0)
        // but keeps facing forward, despite the source's 90 degree yaw.
        var copy = Make<MoveTo>("copy", null, m => { m.target = thing; m.source = source; m.sourceRotation = false; });
        Near(new Vector3(0, 5, 0), thing.position);
        Near(Vector3.forward, thing.forward);
        copy.enabled = false;
        Near(Vector3.zero, thing.position);
    }

    [Fact]
    public void Sensors_HoldTheirReadingWhileTimeStandsStill()
    {
        Transform mover = At(0, 0, 0);
        GameObject ahead = Go("ahead");
        // The sensor goes through Loaded so that its serialization callback has run, as it would
        // for a sensor placed in a scene.
        Loaded(Make<ForwardMovementSensor>("fwd", null, s => { s.movementSource = mover; s.output = ahead; }));
        var v = new GameObject("v").AddComponent<VelocityTracker>();
        Host.Frame();
        mover.position = new Vector3(0, 0, 0.1f);
        v.transform.position = new Vector3(0, 0.1f, 0);
        Host.Frame();
        Assert.True(ahead.activeSelf);
        v.transform.position = new Vector3(0, 0.2f, 0);
        // A zero-length frame must not reset the sensor's output or change the measured velocity,
        // which stays at the 6 units per second from the previous frame.
        Host.Frame(0f);
        Assert.True(ahead.activeSelf);
        Near(new Vector3(0, 6, 0), v.velocity, 0.01f);
    }

    [Fact]
    public void Sensors_SpeedForwardAlignmentTapDuration()
    {
        Transform mover = At(0, 0, 0), other = At(0, 0, 0);
        GameObject fast = Go("fast"), ahead = Go("ahead"), aligned = Go("aligned"), tap = Go("tap"), held = Go("held"), lasting = Go("lasting");
        var probe = held.AddComponent<EnableSyncProbe>();
        held.SetActive(false);
        Make<SpeedSensor>("speed", null, s => { s.source = mover; s.output = fast; });
        Loaded(Make<ForwardMovementSensor>("fwd", null, s => { s.movementSource = mover; s.output = ahead; }));
        Loaded(Make<AlignmentSensor>("align", null, s => { s.inputOther = other; s.output = aligned; }));
        new GameObject("tap").AddComponent<TapSensor>().outputPitchPos = tap;
        // DurationSensor is looked up by name in the assembly that holds EnableSyncProbe. Its
        // input and output fields are then filled through Set.
        var dur = new GameObject("dur").AddComponent(probe.GetType().Assembly.GetType("DurationSensor"));
        Set(dur, "input", probe);
        Set(dur, "output", lasting);
        Host.Frame();
        // During the second frame the mover steps straight forward, the other transform yaws 10
        // degrees, the gyro spins on x and the held probe turns on. This sets every output except
        // lasting, which needs the input to stay on for a while.
        mover.position = new Vector3(0, 0, 0.1f);
        other.rotation = Quaternion.Euler(0, 10, 0);
        GvrController.Gyro = new Vector3(3, 0, 0);
        held.SetActive(true);
        Host.Frame();
        Assert.True(fast.activeSelf && ahead.activeSelf && aligned.activeSelf && tap.activeSelf);
        Assert.False(lasting.activeSelf);
        // The next step is diagonal and the yaw change repeats, with the gyro still. After 0.25 s
        // only speed and duration stay on, so a 45 degree heading is outside the forward cone.
        mover.position = new Vector3(0.1f, 0, 0.2f);
        other.rotation = Quaternion.Euler(0, 20, 0);
        GvrController.Gyro = Vector3.zero;
        Host.Run(0.25f);
        Assert.True(fast.activeSelf && lasting.activeSelf);
        Assert.False(ahead.activeSelf || aligned.activeSelf || tap.activeSelf);
        GvrController.Gyro = new Vector3(3, 0, 0);
        // Turning the probe off clears lasting on the next frame, and the renewed gyro spin turns
        // the tap output back on.
        held.SetActive(false);
        Host.Frame();
        Assert.True(tap.activeSelf);
        Assert.False(lasting.activeSelf);
    }

    [Fact]
    public void Sensors_PlacedInALoadedSceneKeepTheirCone()
    {
        Transform mover = At(0, 0, 0);
        GameObject ahead = Go("ahead");
        // The sensor is built by the scene factory, so it only exists once the additive load runs.
        // The two frames let the load finish before the mover steps diagonally and the sensor must
        // still reject it.
        Host.AddScene("Levels/Walk", () => Make<ForwardMovementSensor>("fwd", null, s => { s.movementSource = mover; s.output = ahead; }));
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Levels/Walk", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        Host.Frame();
        Host.Frame();
        mover.position = new Vector3(0.1f, 0, 0.1f);
        Host.Frame();
        Assert.False(ahead.activeSelf);
    }

    [Fact]
    public void DurationSensor_RefusesToOutputToItself()
    {
        var go = new GameObject("dur");
        var dur = (Behaviour)go.AddComponent(typeof(EnableSyncProbe).Assembly.GetType("DurationSensor"));
        // Pointing the output at its own object makes the sensor disable itself and log a warning
        // instead of toggling its host.
        Set(dur, "output", go);
        Host.Frame();
        Assert.False(dur.enabled);
        Assert.True(go.activeSelf);
        Logged("Warning: ", "attempting to output to itself");
    }

    [Fact]
    public void VelocityTracker_MeasuresUnitsPerSecond()
    {
        var v = new GameObject("v").AddComponent<VelocityTracker>();
        Host.Frame();
        v.transform.position = new Vector3(0, 0.1f, 0);
        Host.Frame();
        // A 0.1 step in one default frame gives 6 units per second along y.
        Near(new Vector3(0, 6, 0), v.velocity, 0.01f);
    }

    [Fact]
    public void AnimOnEnable_SetsParametersAndRestores()
    {
        var fx = new GameObject("fx");
        fx.SetActive(false);
        var anim = fx.AddComponent<Animator>();
        // The stale integer is set while fx is inactive, so the zero read back shows that
        // AnimResetOnEnable cleared it when the object was enabled.
        anim.SetInteger("stale", 3);
        fx.AddComponent<AnimResetOnEnable>();
        var b = fx.AddComponent<AnimBoolOnEnable>(); b.parameter = "open"; b.whenDisabled = true;
        var v = fx.AddComponent<AnimValueOnEnable>(); v.parameter = "speed"; v.value = 2; v.animator = anim;
        fx.AddComponent<AnimEventOnEnable>().trigger = "hit";
        // The blend plane is fx itself and the input is yawed 90 degrees, so the input points
        // fully along the plane's right. That gives side 1 and fwd 0.
        var p = fx.AddComponent<AnimBlendPlane>(); p.plane = fx.transform; p.input = At(0, 0, 0); p.animator = anim;
        p.forwardParameter = "fwd"; p.rightParameter = "side"; p.input.rotation = Quaternion.Euler(0, 90, 0);
        fx.SetActive(true);
        Assert.Equal(0, anim.GetInteger("stale"));
        Assert.True(anim.GetBool("open") && anim.IsTriggerSet("hit"));
        Assert.Equal(2f, anim.GetFloat("speed"));
        Close(1f, anim.GetFloat("side"));
        Close(0f, anim.GetFloat("fwd"));
        // On disable, the bool flagged whenDisabled is cleared and the value parameter drops back
        // to 0.
        fx.SetActive(false);
        Assert.False(anim.GetBool("open"));
        Assert.Equal(0f, anim.GetFloat("speed"));
    }

    [Fact]
    public void AnimEvent_SkipsWithoutAnimatorAndPicksRandomByWeight()
    {
        // This object has no Animator anywhere, so both components must skip their work without
        // logging an exception.
        Make<AnimBoolOnEnable>("bare", null, b => { b.parameter = "open"; b.gameObject.AddComponent<AnimEventOnEnable>().trigger = "hit"; });
        Assert.DoesNotContain(Host.log, l => l.StartsWith("Exception: "));

        Random.InitState(3);
        var anim = new GameObject("rig").AddComponent<Animator>();
        anim.SetTrigger("a"); anim.SetTrigger("b");
        var ev = Make<AnimEventOnEnable>("fx", null, e =>
        {
            e.clear = true; e.whenDisabled = true; e.animator = anim;
            // A zero weight is never picked, so the only possible choice is b; the seed only makes
            // the draw repeatable.
            e.randomTrigger.Add(new AnimEventBehaviour.RandomTrigger { trigger = "a", weight = 0 });
            e.randomTrigger.Add(new AnimEventBehaviour.RandomTrigger { trigger = "b", weight = 1 });
        });
        // With clear set, enabling the component resets the a and b triggers that were set
        // beforehand.
        Assert.False(anim.IsTriggerSet("a") || anim.IsTriggerSet("b"));
        ev.clear = false;
        // Clear is turned off first so that disabling, which fires because whenDisabled is set,
        // only adds the random trigger b.
        ev.enabled = false;
        Assert.True(anim.IsTriggerSet("b"));
        Assert.False(anim.IsTriggerSet("a"));
    }

    [Fact]
    public void AnimState_EnablerAndEventSwitchPinnedOutput()
    {
        var label = ScriptableObject.CreateInstance<Label>();
        var anim = new GameObject("rig").AddComponent<Animator>();
        // The labelled prop is a child of the animator's object, so the non-global search below
        // the animator finds it. The state argument is default because only the animator is used.
        var prop = Pinned(label, anim.transform);
        prop.SetActive(false);
        var en = ScriptableObject.CreateInstance<AnimStateEnabler>(); en.output = label;
        en.OnStateEnter(anim, default, 0);
        Assert.True(prop.activeSelf);
        en.OnStateExit(anim, default, 0);
        Assert.False(prop.activeSelf);
        var ev = ScriptableObject.CreateInstance<AnimStateEvent>(); ev.output = label;
        ev.OnStateEnter(anim, default, 0);
        // The first update leaves the prop off and the second turns it on, so the switch point for
        // the event lies between these two state infos.
        ev.OnStateUpdate(anim, new AnimatorStateInfo(0.2f, 2f), 0);
        Assert.False(prop.activeSelf);
        ev.OnStateUpdate(anim, new AnimatorStateInfo(0.3f, 2f), 0);
        Assert.True(prop.activeSelf);
        ev.OnStateExit(anim, default, 0);
        Assert.False(prop.activeSelf);
    }

    [Fact]
    public void AnimStateEnabler_LooksUnderItsAnimatorUnlessGlobal()
    {
        var label = ScriptableObject.CreateInstance<Label>();
        var anim = new GameObject("rig").AddComponent<Animator>();
        var elsewhere = Pinned(label, null);
        var en = ScriptableObject.CreateInstance<AnimStateEnabler>(); en.output = label;
        // The pinned object is not under the animator, so the local search fails, logs a warning
        // and leaves it active. Setting global widens the search and the exit turns it off.
        en.OnStateExit(anim, default, 0);
        Assert.True(elsewhere.activeSelf);
        Logged("Warning: ", "did not find label");
        en.global = true;
        en.OnStateExit(anim, default, 0);
        Assert.False(elsewhere.activeSelf);
    }

    [Fact]
    public void AnimStateEnabler_WithNoOutputOnlyWarns()
    {
        var anim = new GameObject("rig").AddComponent<Animator>();
        // With no output label assigned, entering the state only logs the warning and changes
        // nothing.
        ScriptableObject.CreateInstance<AnimStateEnabler>().OnStateEnter(anim, default, 0);
        Logged("Warning: ", "did not find label  for turning on");
    }

    [Fact]
    public void Materials_SwapPlayAndScrollThroughPool()
    {
        Material plain = new Material(), glow = new Material();
        var r = Go("r").AddComponent<MeshRenderer>();
        r.sharedMaterial = plain;
        var ps = r.gameObject.AddComponent<ParticleSystem>();
        // Enabling fx swaps the renderer to glow and plays the particle system. Deactivating it
        // restores plain and stops playback.
        var mo = Make<MaterialOnEnable>("fx", null, m => { m.material = glow; m.target = r; m.gameObject.AddComponent<ParticleOnEnable>().system = ps; });
        var fx = mo.gameObject;
        Assert.Same(glow, r.sharedMaterial);
        Assert.True(ps.isPlaying);
        fx.SetActive(false);
        Assert.Same(plain, r.sharedMaterial);
        Assert.True(ps.isStopped);

        var pool = Go("pool").AddComponent<MaterialPool>();
        var water = Make<MaterialPoolOverride>("water", null, o => { o.gameObject.AddComponent<MeshRenderer>().sharedMaterial = plain; o.pool = pool; });
        Make<TextureScroll>("scroll", null, s => { s.materialToScroll = plain; s.materialPool = pool; });
        // After half a second the borrowed copy is offset by 0.25 while plain keeps a zero offset,
        // so the scroll acts on the pool's clone and never on the shared source.
        Host.Run(0.5f);
        var shown = water.GetComponent<Renderer>();
        Close(0.25f, shown.sharedMaterial.GetTextureOffset("_MainTex").x);
        Close(0f, plain.GetTextureOffset("_MainTex").x);
        water.enabled = false;
        Assert.Same(plain, shown.sharedMaterial);
    }

    [Fact]
    public void Materials_ReturningTwiceOnlyWarns()
    {
        var plain = new Material();
        var pool = Go("pool").AddComponent<MaterialPool>();
        var fx = new GameObject("fx").AddComponent<ParticleOnEnable>();
        // The second Return of the same clone only warns that fx is no longer a borrower, and
        // still hands back the source material.
        var clone = pool.Borrow(fx, plain);
        Assert.Same(plain, pool.Return(fx, plain, clone));
        Assert.Same(plain, pool.Return(fx, plain, clone));
        Logged("Warning: ", "but it was not a borrower");
    }

    [Fact]
    public void Materials_MissingPartsAreSkippedOrRefused()
    {
        Assert.False(new GameObject("scroll").AddComponent<TextureScroll>().enabled);
        Logged("Warning: ", "does not have a material assigned");
        var fx = new GameObject("fx").AddComponent<ParticleOnEnable>();
        fx.enabled = false;
        // Passing neither a source nor a clone logs an error and returns null without throwing.
        Assert.Null(Go("pool").AddComponent<MaterialPool>().Return(fx, null, null));
        Logged("Error: ", "did not specify either a source or clone");
        Assert.DoesNotContain(Host.log, l => l.StartsWith("Exception: "));
    }

    [Fact]
    public void CameraBlank_FadesEachCameraToBlackAndBack()
    {
        var eye = Go("eye").AddComponent<Camera>();
        var inner = Go("inner", eye.transform).AddComponent<Camera>();
        eye.tag = "MainCamera"; eye.cullingMask = 5; inner.cullingMask = 6;
        var blank = Make<CameraBlank>("blank", null, b => { b.permanent = false; b.fadeMaterial = new Material(); });
        // After 0.6 s both the main camera and its child camera render nothing, and the fade quad
        // under the eye is fully opaque. Disabling and waiting again restores each original
        // culling mask and removes every Blanker.
        Host.Run(0.6f);
        Assert.Equal(0, eye.cullingMask);
        Assert.Equal(0, inner.cullingMask);
        Assert.Equal(1f, eye.GetComponentsInChildren<MeshRenderer>()[0].material.color.a);
        blank.enabled = false;
        Host.Run(0.6f);
        Assert.Equal(5, eye.cullingMask);
        Assert.Equal(6, inner.cullingMask);
        Assert.Empty(eye.GetComponentsInChildren<CameraBlank.Blanker>());
    }

    [Fact]
    public void ShadowManager_UnderRootParentFollowsTrackers()
    {
        var body = At(10, 0, 0);
        var hand = At(1, 1, 0, body);
        var foot = At(2, 1, 0, hand);
        var shadow = Make<ShadowManager>("shadow", body, s =>
        {
            // The shadow is placed relative to its body parent instead of the world. It follows
            // the trackers from index 0, and the expected height, scale and _Alpha are set by
            // where they sit.
            s.LocationTrackers = new[] { hand, foot };
            s.ShadowInWorldSpace = false;
            s.TrackPosition = 0;
        });
        Host.Frame();
        Near(new Vector3(2, 0.15f, 0), shadow.transform.localPosition);
        Close(0.95f, shadow.transform.localScale.x);
        var block = new MaterialPropertyBlock();
        shadow.GetComponent<MeshRenderer>().GetPropertyBlock(block);
        Close(0.8f, block.GetFloat(Shader.PropertyToID("_Alpha")));
    }

    [Fact]
    public void LaserPointer_BeamReachesHotspotOrMisses()
    {
        var input = new GameObject("pointer").AddComponent<VRInput>();
        var spot = At(0, 0, 4).gameObject.AddComponent<VRHotspot>();
        var laser = input.gameObject.AddComponent<LaserPointer>();
        laser.beam = Go("beam", input.transform).transform;
        laser.hilight = Go("hilight");
        laser.missDistance = 50;
        // The hotspot is 4 units straight ahead, so the beam is scaled to 4 and the highlight is
        // shown at the hit point. Once the hotspot moves aside, the beam stretches to missDistance
        // and the highlight hides.
        Host.Frame();
        Close(4f, laser.beam.localScale.z);
        Assert.True(laser.hilight.activeSelf);
        Near(new Vector3(0, 0, 4), laser.hilight.transform.position);
        spot.transform.position = new Vector3(4, 0, 0);
        Host.Frame();
        Close(50f, laser.beam.localScale.z);
        Assert.False(laser.hilight.activeSelf);
    }

    [Fact]
    public void DebugReadouts_FpsNeedleAndTransformText()
    {
        var fps = new GameObject("fps").AddComponent<FPSDisplay>();
        fps.at60 = At(0, 0, 0); fps.at30 = At(1, 0, 0); fps.at10 = At(3, 0, 0); fps.needle = At(0, 0, 0);
        fps.green = Go("green"); fps.yellow = Go("yellow"); fps.red = Go("red");
        var dbg = new GameObject("dbg");
        var text = dbg.AddComponent<TextMesh>();
        var show = dbg.AddComponent<DebugTransformDisplay>();
        show.Title = "Hand"; show.ShowPosition = true; show.ObjToShow = At(1, 2, 3).gameObject;
        // The expected needle halfway between at60 and at30 fits 0.025 s lying midway between 1/60
        // s and 1/30 s, and that band shows yellow. A 0.5 s frame is slower than 10 fps, so the
        // needle is held at at10 and red shows.
        Host.Frame(0.025f);
        Assert.True(fps.yellow.activeSelf);
        Assert.False(fps.green.activeSelf || fps.red.activeSelf);
        Near(new Vector3(0.5f, 0, 0), fps.needle.position);
        Assert.Equal("Hand\r\nPos: (1.0, 2.0, 3.0)\r\n", text.text);
        Host.Frame(0.5f);
        Assert.True(fps.red.activeSelf);
        Near(new Vector3(3, 0, 0), fps.needle.position);
    }

    [Fact]
    public void Trails_MeleeRibbonFromBaseAndTipAndSegmentsFollow()
    {
        var trail = Make<MeleeWeaponTrail>("blade", null, t =>
        {
            Set(t, "_base", At(0, 0, 0, t.transform)); Set(t, "_tip", At(0, 1, 0, t.transform));
            Set(t, "_colorOverTime", new Gradient()); Set(t, "_colorBySpeed", new Gradient()); Set(t, "_autoDestruct", true);
        });
        var ribbon = Object.FindObjectOfType<MeshFilter>();
        var segs = new GameObject("segs").AddComponent<Trail>();
        segs.source = trail.transform;
        for (int i = 0; i < 3; i++) Go("seg", segs.transform);
        // The blade is sampled at x 0, 0.2 and 0.4. The ribbon keeps the last two samples as four
        // vertices, base then tip, joined by two triangles.
        for (int i = 0; i < 3; i++) { trail.transform.position = new Vector3(0.2f * i, 0, 0); Host.Frame(); }
        var v = ribbon.sharedMesh.vertices;
        Assert.Equal(4, v.Length);
        Near(new Vector3(0.2f, 0, 0), v[0]);
        Near(new Vector3(0.4f, 1, 0), v[3]);
        Assert.Equal(new[] { 0, 1, 2, 3, 2, 1 }, ribbon.sharedMesh.triangles);
        Near(new Vector3(0.1f, 0, 0), segs.transform.GetChild(1).position);
        Assert.False(segs.transform.GetChild(2).gameObject.activeSelf);
        // Once emission stops and the trail fades, _autoDestruct destroys both the trail and its
        // ribbon object. Unity's overloaded equality makes both compare equal to null.
        trail.Emit = false;
        Host.Run(1.1f);
        Assert.True(trail == null && ribbon == null);
    }

    [Fact]
    public void Trails_ABreakInEmissionBreaksTheRibbon()
    {
        var trail = Make<MeleeWeaponTrail>("blade", null, t =>
        {
            Set(t, "_base", At(0, 0, 0, t.transform)); Set(t, "_tip", At(0, 1, 0, t.transform));
            Set(t, "_colorOverTime", new Gradient()); Set(t, "_minSpeed", 0f);
        });
        var ribbon = Object.FindObjectOfType<MeshFilter>();
        void MoveTo(float x, float z) { trail.transform.position = new Vector3(x, 0, z); Host.Frame(); }
        MoveTo(0.2f, 0);
        MoveTo(0.4f, 0);
        // One frame without emission splits the ribbon, giving two separate quads of four vertices
        // each whose triangles never share an index across the gap.
        trail.Emit = false;
        Host.Frame();
        trail.Emit = true;
        MoveTo(0.4f, 0.5f);
        MoveTo(0.4f, 1f);
        Assert.Equal(8, ribbon.sharedMesh.vertices.Length);
        Assert.Equal(new[] { 0, 1, 2, 3, 2, 1, 4, 5, 6, 7, 6, 5 }, ribbon.sharedMesh.triangles);
    }
}
