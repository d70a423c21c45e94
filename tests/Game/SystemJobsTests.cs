using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Assets.Scripts.TweenWrap;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.Loading;
using Assets.Scripts.UI_new.Popups.Message;
using Core.Analytics;
using DG.Tweening;
using LorbeRen;
using StandInServer;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    /// <summary>Boot-scene objects that the fixture's boot leaves out, built as the boot scene holds them.</summary>
    static class SystemBootScene
    {
        static GameObject _root;

        static GameObject Root()
        {
            if (_root == null)
            {
                _root = new GameObject("DoNotDestroyOnLoad");
                Object.DontDestroyOnLoad(_root);
            }
            return _root;
        }

        public static SocialLogin SocialLogin()
        {
            if (global::SocialLogin.instance == null)
            {
                var go = new GameObject("SocialLogin");
                go.transform.SetParent(Root().transform);
                go.AddComponent<SocialLogin>();
                EngineLoop.Step(); // Start
            }
            return global::SocialLogin.instance;
        }

        /// <summary>The main camera (with the audio listener), AATime and the SoundManager.</summary>
        public static SoundManager SoundManager()
        {
            if (LorbeRen.SoundManager.Instance == null)
            {
                if (Camera.main == null)
                {
                    var cam = new GameObject("Main Camera") { tag = "MainCamera" };
                    cam.transform.SetParent(Root().transform);
                    cam.AddComponent<Camera>();
                    cam.AddComponent<AudioListener>();
                }
                if (AATime.instance == null)
                    new GameObject("AATime").AddComponent<AATime>().transform.SetParent(Root().transform);
                new GameObject("SoundManager").AddComponent<SoundManager>().transform.SetParent(Root().transform);
            }
            return LorbeRen.SoundManager.Instance;
        }

        /// <summary>The persistent references, blank: no materials, curves or clips.</summary>
        public static PersistentRefs PersistentRefs()
        {
            if (global::PersistentRefs.instance == null)
            {
                var go = new GameObject("PersistentRefs");
                go.transform.SetParent(Root().transform);
                go.AddComponent<PersistentRefs>().openCardSoundByRarity = new AudioClip[4];
            }
            return global::PersistentRefs.instance;
        }

        /// <summary>An imported clip of the given length (the engine reads it from the audio file).</summary>
        public static AudioClip Clip(float seconds)
        {
            var clip = new AudioClip { name = "clip" };
            typeof(AudioClip).GetProperty("length").SetValue(clip, seconds);
            return clip;
        }
    }

    [Collection("Game")]
    public class SystemGameTests
    {
        readonly GameSession _session;
        public SystemGameTests(GameSession session) { _session = session; }

        static PopupMessage Shown() => Object.FindObjectsOfType<PopupMessage>().FirstOrDefault(p => !p.IsClosed);
        static string Text(PopupBase popup, string child) => popup.transform.Find(child).GetComponent<TextMeshProUGUI>().text;

        /// <summary>
        /// Points the game at a second stand-in server that refuses logins with the opcode, logs in through the loading
        /// popup as the menu does, and steps on until the popup's wait for the connection has run out.
        /// </summary>
        static PopupMessage LogInRefusedWith(ushort refusal)
        {
            var sockets = Core.Options.Server.Sockets;
            using var other = new GameServer(0) { RefuseLogin = refusal }.Start();
            Core.Options.Server.Sockets = new List<Eppy.Tuple<string, int>> { new Eppy.Tuple<string, int>("127.0.0.1", other.Port) };
            try
            {
                GameSession.PlayMenuScene();
                GameCore.Instance.PopupManager.CreatePopup<PopupLoading>(new PopupLoadingInitArgs(() => { }, true));
                GameSession.Until(() => Shown() != null); // past the popup's jailbreak check (job 43), the server's answer
                // The popup waits 5 s for its connection, then drops it: that must not hit the next login.
                EngineLoop.RunFor(5.5f);
                GameSession.Until(() => MessageManager.Instance.network == null);
                return Shown();
            }
            finally
            {
                Core.Options.Server.Sockets = sockets;
            }
        }

        /// <summary>Back to a fresh Menu scene (by the popup's button where it reloads, else as a battle's end does), then the login.</summary>
        void BackToTheMenu(PopupMessage popup, bool reloads)
        {
            if (reloads)
                popup.CloseWithCallback();
            else
                GameCore.Instance.RunMenuScene();
            GameSession.Until(() => GameObject.FindGameObjectWithTag("PopupsRoot") == null);
            _session.LogIn();
            Assert.True(MessageManager.Instance.IsConnected);
        }

        [Fact]
        public void MaintenanceAtTheGatewayShowsTheMessageThenReloadsTheGame()
        {
            SystemBootScene.SocialLogin();
            EngineLoop.Exceptions.Clear();
            var popup = LogInRefusedWith(Op.Maintenance);
            Assert.Equal("PopupMessage_" + MessageConsts.ServerIsNotAvaliable, Text(popup, "Message"));
            Assert.False(MessageManager.Instance.IsConnected);
            Assert.IsType<AnalyticsDebug>(GameCore.Instance.Analytics); // logs the popup's show and close, sending nothing
            BackToTheMenu(popup, true);
            Assert.Equal(30, GameCore.Instance.CardManager.CurrentDeck.GetCardsId().Count);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void VersionUpdateInactiveUserAndKickEachShowTheirMessage()
        {
            SystemBootScene.SocialLogin();
            EngineLoop.Exceptions.Clear();
            // A wrong version offers only the store: the popup cannot be closed and nothing reloads.
            var popup = LogInRefusedWith(Op.VersionUpdateRequired);
            Assert.Equal("PopupMessage_" + MessageConsts.WrongVersion, Text(popup, "Message"));
            Assert.Equal("PopupMessage_" + MessageConsts.Button_Update, Text(popup, "Button/Text"));
            popup.Close();
            Assert.False(popup.IsClosed);
            BackToTheMenu(popup, false);
            // An inactive user is told so while loading and may only quit.
            popup = LogInRefusedWith(Op.UserNotActive);
            Assert.Equal("PopupMessage_" + MessageConsts.UserNotActive, Text(popup, "Message"));
            Assert.Equal("PopupMessage_" + MessageConsts.Button_Exit, Text(popup, "Button/Text"));
            BackToTheMenu(popup, false);
            // A login from another device drops this one; closing the message reloads.
            popup = LogInRefusedWith(Op.Disconnect);
            Assert.Equal("PopupMessage_" + MessageConsts.LoginFromOtherDevice, Text(popup, "Message"));
            BackToTheMenu(popup, true);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void MusicAndEffectsPlayAtTheVolumesOfTheOptions()
        {
            SystemBootScene.SoundManager();
            var options = GameCore.Instance.GameOptions;
            var (volume, music, sfx) = (options.MusicVolume, options.MusicAvailable, options.SoundEffectsAvailable);
            options.SetMusicAvailability(true);
            options.SetMusicVolume(50);
            var theme = new GameObject("Theme").AddComponent<SoundPlayer>();
            (theme.SoundType, theme.LoopSound, theme.MaxSoundTime, theme.StopOnDisable) = (SoundTypes.Music, true, -1, true);
            theme.Sounds = new[] { SystemBootScene.Clip(2) };
            theme.Play();
            var source = Camera.main.GetComponents<AudioSource>().Single(s => s.clip == theme.Sounds[0]);
            Assert.True(source.loop);
            Assert.Equal(0.8f * 0.5f * 0.5f, source.volume, 3); // the music category's 0.8 × (50 %)²
            options.SetMusicAvailability(false);
            Assert.Equal(0f, source.volume);
            // An effect plays once for its length, then its source goes back to the pool; effects off mute it.
            options.SetSoundEffectsAvailability(false);
            var click = new GameObject("Click").AddComponent<SoundPlayer>();
            (click.SoundType, click.PlayOnceAndStop, click.Sounds) = (SoundTypes.UI, true, new[] { SystemBootScene.Clip(0.5f) });
            click.Play();
            var clickSource = Camera.main.GetComponents<AudioSource>().Single(s => s.clip == click.Sounds[0]);
            Assert.Equal(0f, clickSource.volume);
            EngineLoop.RunFor(0.6f);
            Assert.Null(clickSource.clip);
            Assert.Same(theme.Sounds[0], source.clip); // the loop plays on until its player goes
            Object.Destroy(theme.gameObject);
            Object.Destroy(click.gameObject);
            EngineLoop.Step();
            Assert.Null(source.clip);
            options.SetMusicVolume(volume);
            options.SetMusicAvailability(music);
            options.SetSoundEffectsAvailability(sfx);
        }

        [Fact]
        public void SocialLoginStaysUnavailableWithoutASignedInPlayer()
        {
            var social = SystemBootScene.SocialLogin();
            Assert.Equal(SocialState.Unavailable, social.state.value);
            social.Authenticate(); // the options popup's sign-in button
            Assert.Equal(SocialState.Unavailable, social.state.value);
            Assert.False(ClientPersistentStorage.data.userWasBindedToGameCenter);
            EngineLoop.RunFor(2); // its watcher polls each second; sending auth data would mark the binding Loading
            Assert.Equal(SocialBindState.Unknown, social.bindState.value);
        }

        [Fact]
        public void AnAccountDiscrepancyFromTheServerAsksWhichProfileToKeep()
        {
            SystemBootScene.SocialLogin();
            var header = new Header(Header.MsgMagic, Assets.Scripts.Shared.OpcodeTypeEnum.BackendGCAuthDiscrepancyBe2Fe, 0);
            MessageManager.Instance.ProcessMessage(new MessageAuthDiscrepancy(header, System.Guid.NewGuid(), "Other", 7));
            var popup = Object.FindObjectsOfType<PopupResolveAuth>().Single(p => !p.IsClosed);
            Assert.Equal("Popup_Resolve_Auth_Body", Text(popup, "Body"));
            popup.OnUseLocalUser();
            Assert.True(popup.IsClosed);
            Assert.Equal(AuthResolveDecisionType.TakeLocalUserAndIgnoreGc, popup.decision.value);
            EngineLoop.Step(); // the choice goes to the server
            Assert.Empty(EngineLoop.Exceptions);
        }

    }

    /// <summary>LorbeRen's atlas animation and spawner, over an atlas built in code (sprites over a blank texture).</summary>
    public class SystemAtlasTests
    {
        public SystemAtlasTests() { EngineLoop.Reset(); }

        /// <summary>A unit whose body spawns the prefab's effect at half its 1 s cycle, initialized for the player.</summary>
        static AtlasAnimator UnitSpawning(System.Type effect, System.Action<SpawnParams> options = null)
        {
            var settings = new GameObject("AA");
            settings.AddComponent<AATime>();
            var aa = settings.AddComponent<AASettings>();
            (aa.DefaultShadowType, aa.BothIslandsPivot) = (ShadowTypes.OFF, new GameObject("BothIslands").transform);
            var frames = Enumerable.Range(0, 4).Select(i => Sprite.Create(new Texture2D(), new Rect(0, 0, 8, 8), Vector2.zero)).ToArray();
            var unit = new GameObject("Unit");
            var body = new GameObject("Body");
            body.transform.SetParent(unit.transform);
            var sprite = body.AddComponent<AASprite>();
            (sprite.PlayTime, sprite.TotalDir, sprite.TotalFrames, sprite.MainSprites, sprite.MainFlipX) = (1f, 1, 4, frames, new bool[4]);
            var spark = new GameObject("Spark");
            spark.SetActive(false);
            if (effect != null) spark.AddComponent(effect);
            var spawn = new SpawnParams();
            (spawn.CommonOpt.GOLifeTime, spawn.CommonOpt.GORotationParams, spawn.CommonOpt.Sounds) = (0.25f, new RotationParams(), new AudioClip[0]);
            options?.Invoke(spawn);
            body.AddComponent<AATransform>().MainTransformData = new TransformData();
            body.AddComponent<AASpawner>().SpawnEvents = new[] { new SpawnEvent { Prefab = spark, SpawnTime = 0.5f, SpawnPointID = -1, SpawnParams = spawn } };
            var animator = unit.AddComponent<AtlasAnimator>();
            (animator.HealthBar, animator.GlobalComponents, animator.RandomMOVEFrame) = (new HBController { Type = -1 }, new List<AABase>(), false);
            animator.AnimationStates.Add(new AAState { Name = "IDLE", PlayerObject = body });
            Assert.True(animator.Initialize(OwnerTypes.Player));
            return animator;
        }

        [Fact]
        public void AnimatorPlaysItsFramesAndItsSpawnerReusesPooledEffects()
        {
            var animator = UnitSpawning(null);
            var unit = animator.gameObject;
            var body = unit.transform.Find("Body").gameObject;
            var frames = body.GetComponent<AASprite>().MainSprites;
            Assert.False(unit.activeSelf);
            Assert.True(animator.PlayIdle());
            var renderer = body.GetComponent<SpriteRenderer>();
            Assert.Same(frames[0], renderer.sprite);
            EngineLoop.RunFor(0.375f);
            Assert.Same(frames[1], renderer.sprite);
            Assert.Empty(Object.FindObjectsOfType<AASpawnedObject>());
            EngineLoop.RunFor(0.25f); // the spawn at half the cycle
            var fx = Object.FindObjectsOfType<AASpawnedObject>().Single();
            Assert.Same(frames[2], renderer.sprite);
            EngineLoop.RunFor(0.25f); // its lifetime is up: back to the pool
            Assert.False(fx.gameObject.activeSelf);
            EngineLoop.RunFor(0.75f); // the next cycle's spawn takes it from the pool again
            Assert.True(fx.gameObject.activeSelf);
            Assert.Single(Object.FindObjectsOfType<AASpawnedObject>());
            Assert.Same(frames[2], renderer.sprite);
            Assert.True(animator.StopAll());
            Assert.False(unit.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ProjectilesAndBeamsWithoutATargetAreNotLeftBehind()
        {
            Assert.True(UnitSpawning(typeof(AASpawnedProjectile)).PlayIdle());
            Assert.True(UnitSpawning(typeof(AASpawnedBeam)).PlayIdle());
            EngineLoop.RunFor(3.2f); // three spawns each, no attack target set
            Assert.DoesNotContain(Object.FindObjectsOfType<AASpawnedObject>(), fx => fx.gameObject.activeInHierarchy);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AnObjectTakenBeforeClearPoolDoesNotGoIntoAnotherPrefabsPool()
        {
            var (a, b) = (new GameObject("A"), new GameObject("B"));
            a.AddComponent<PlayableBehaviour>();
            b.AddComponent<PlayableBehaviour>();
            AAObjectPool.ClearPool(); // the scene's start
            Assert.True(AAObjectPool.GetObject(a, typeof(PlayableBehaviour), null, out var fromA, out var reusable, out _));
            AAObjectPool.ClearPool(); // the next scene's start
            Assert.True(AAObjectPool.GetObject(b, typeof(PlayableBehaviour), null, out _, out _, out _));
            AAObjectPool.PutObject(fromA, reusable, null);
            Assert.True(AAObjectPool.GetObject(b, typeof(PlayableBehaviour), null, out var fromB, out _, out _));
            Assert.NotSame(fromA, fromB);
        }

        [Fact]
        public void AFixedAngleEffectKeepsItsAngleEachTimeItIsReused()
        {
            new GameObject("AATime").AddComponent<AATime>();
            var fx = new GameObject("Fx");
            var rotation = new RotationController();
            var fixedAngle = new RotationParams { enabled = true, SetupMethod = RotationSetupMethods.FixedAngle, FixedAngle = 30, AnglePerDirection = new float[0] };
            for (int use = 0; use < 3; use++)
            {
                rotation.ResetComponent(); // as AASpawnedObject resets a pooled object
                Assert.True(rotation.Initialize(fixedAngle, fx, null, null, null)); // and plays it again
                Assert.True(rotation.Play(0));
                Assert.Equal(30f, fx.transform.eulerAngles.z, 3);
            }
        }

        [Fact]
        public void SoundManagerKeepsOneSetOfSourcesWhenDisabledAndEnabledAgain()
        {
            var sounds = SystemBootScene.SoundManager();
            sounds.enabled = false;
            sounds.enabled = true;
            EngineLoop.Step();
            Assert.Equal(sounds.MaxAudioSources, Camera.main.GetComponents<AudioSource>().Length);
        }
    }

    /// <summary>The tweened UI effects on the DOTween replacement: the wrapper the tutorial and menus play, and the coin fly.</summary>
    public class SystemTweenEffectTests
    {
        public SystemTweenEffectTests() { EngineLoop.Reset(); }

        [Fact]
        public void WrapperPlaysItsTweensTogetherAndRewindRestoresTheStart()
        {
            var panel = new GameObject("Panel");
            var group = panel.AddComponent<CanvasGroup>();
            var effect = new GameObject("Effect").AddComponent<DOTweenWrapper>();
            effect.TweenList.Add(new TweenData { GameObject = panel, TweenEffect = TweenEffects.Transform_LocalMove, Vector3 = new Vector3(10, 0, 0), Duration = 0.5f });
            effect.TweenList.Add(new TweenData { GameObject = panel, TweenEffect = TweenEffects.UI_CanvasGroup_Fade, UseInitialValue = true, InitialFloat = 0.5f, Float = 0, Delay = 0.5f, Duration = 0.5f });
            effect.TweenList.Add(new TweenData { GameObject = panel, TweenEffect = TweenEffects.Transform_Scale, Vector3 = new Vector3(2, 2, 2), Loops = -1, LoopType = LoopType.Yoyo, Duration = 0.25f });
            effect.Play();
            Assert.Equal(0.5f, group.alpha); // the initial value is set at once
            EngineLoop.RunFor(0.25f);
            Assert.InRange(panel.transform.localPosition.x, 4.5f, 5.5f);
            Assert.False(effect.IsComplete(true));
            EngineLoop.RunFor(0.8f);
            Assert.Equal(10f, panel.transform.localPosition.x);
            Assert.Equal(0f, group.alpha);
            // The endless pulse never completes, unless one finished cycle is taken as enough.
            Assert.False(effect.IsComplete(false));
            Assert.True(effect.IsComplete(true));
            effect.Rewind();
            Assert.Equal(Vector3.zero, panel.transform.localPosition);
            Assert.Equal(1f, group.alpha);
            Assert.Equal(Vector3.one, panel.transform.localScale);
        }

        [Fact]
        public void CoinsFlyToTheGoldIconAndEachIsCollectedOnce()
        {
            GameObject Prefab(string name, System.Type part) { var go = new GameObject(name); if (part != null) go.AddComponent(part); return go; }
            var source = new GameObject("CoinDropAnchor").AddComponent<RectTransform>();
            var gold = new GameObject("GoldIcon").AddComponent<RectTransform>();
            gold.position = new Vector3(5, 8, 0);
            var effect = new GameObject("CoinScatter").AddComponent<CoinCollectEffectController>();
            (effect.coinPrefab, effect.tailPrefab) = (Prefab("Coin", typeof(SpriteRenderer)), Prefab("Tail", null));
            (effect.sourceBlinkPrefab, effect.destBlinkPrefab) = (Prefab("Blink", typeof(ParticleSystem)), Prefab("Blink", typeof(ParticleSystem)));
            int collected = 0;
            List<CoinItem> Coins() => Enumerable.Range(0, 3).Select(_ => new CoinItem { onCollectCallback = () => collected++ }).ToList();
            effect.Init(source, gold, Coins());
            EngineLoop.RunFor(1f);
            Assert.Equal(0, collected); // each flies its arc, waits, then goes to the icon
            EngineLoop.RunFor(0.9f);
            Assert.Equal(3, collected);
            var coins = effect.GetComponentsInChildren<SpriteRenderer>().Select(r => r.transform.position).ToList();
            Assert.Equal(3, coins.Count);
            Assert.All(coins, p => Assert.True(Vector2.Distance(p, gold.position) < 0.001f));
            // Init again on the same instance just before the first run would end: all of its coins arrive too.
            EngineLoop.RunFor(1.6f);
            effect.Init(source, gold, Coins());
            EngineLoop.RunFor(2f);
            Assert.Equal(6, collected);
            EngineLoop.RunFor(3f);
            Assert.Equal(6, collected);
            Assert.True(effect == null);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
