/*
 * Exercises game code in the test host. The runtime parts are an animation-hold component, music
 * fading and gun sounds over the audio groups, the trail mesh, and touch-driven bullet time in a
 * real story stage. The model parts are grades, achievement steps, the string table, name checks,
 * stat sums and local bit flags. Host-based tests call Host.Reset first and move time with
 * Host.Step or Host.RunSeconds. Tests that need data assign the statics Gun.LocalData or
 * Gun.GameData first, since the code under test takes no data object.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using GunStrider;
using IxriVo;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameModelTests
    {
        [Fact]
        public void AnimTimeHoldsTheNamedClipAtItsTime()
        {
            Host.Reset();
            var go = new GameObject("Model");
            var anim = go.AddComponent<Animation>();
            var preview = go.AddComponent<AnimTime>();
            preview.Name = "shot";
            preview.Time = 0.25f;
            // After one frame the named state must be enabled at full weight with speed 0 and
            // normalizedTime equal to Time, that is, held still rather than playing.
            Host.Step();

            var state = anim["shot"];
            Assert.True(state.enabled);
            Assert.Equal(1f, state.weight);
            Assert.Equal(0f, state.speed);
            Assert.Equal(0.25f, state.normalizedTime);
        }

        /// <summary>
        /// Builds the smallest group the audio code plays: a group with one variation child
        /// "&lt;name&gt;_1" and an AudioSource with a 10-second clip, long enough not to end by
        /// itself within the test.
        /// </summary>
        static DynamicSoundGroup SoundGroup(Transform sounds, string name)
        {
            var group = new GameObject(name).AddComponent<DynamicSoundGroup>();
            group.transform.SetParent(sounds, false);
            var variation = new GameObject(name + "_1");
            variation.transform.SetParent(group.transform, false);
            variation.AddComponent<SoundGroupVariation>();
            variation.AddComponent<AudioSource>().clip = new AudioClip { length = 10f };
            return group;
        }

        [Fact]
        public void FadedMusicStartedAgainPlaysOnAndABulletSoundStopsWhereItPlays()
        {
            Host.Reset();
            // Fresh local data starts with every bit flag cleared, NoSound and NoBgm included.
            Gun.LocalData = new GunLocalData();
            var sounds = new GameObject("Sounds").AddComponent<DynamicSoundGroupCreator>().transform;
            var bgm = new BgmAudio(new GunAudioAsset { Sound = SoundGroup(sounds, "Bgm") });
            bgm.Start();
            // Worked timing: the 1-second fade starts at t=0 and would end at t=1. The restart
            // comes at t=0.5, and the check runs at t=1.5, past that end, so a fade left running
            // would already have stopped the music.
            bgm.FadeAndStop(1f);
            Host.RunSeconds(0.5f);
            bgm.Start();
            Host.RunSeconds(1f);
            Assert.True(bgm.IsPlaying);
            Assert.False(bgm.Fading);

            var shot = new GunAudioAsset { Sound = SoundGroup(sounds, "Shot") };
            shot.Sound.BulletSound = SoundGroup(sounds, "Shot_Bullet");
            // This switch is a static shared by all tests, so the finally block turns it off again
            // even when an assert fails.
            GunSound.UseBulletSound = true;
            try
            {
                GunAudioAsset.Instance inst;
                shot.Play(out inst);
                shot.Stop();
                // Stop on the asset must also stop the instance Play returned while the bullet
                // variant is in use.
                Assert.False(inst.IsPlaying);
            }
            finally
            {
                GunSound.UseBulletSound = false;
            }
        }

        [Fact]
        public void TrailTrianglesWindAlikeAndATrailGoesOnAfterClear()
        {
            Host.Reset();
            var go = new GameObject("Trail");
            // The object stays inactive until both Sources are assigned, so the trail is switched
            // on with its sources already in place.
            go.SetActive(false);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            var trail = go.AddComponent<GunTrailEffect>();
            trail.Sources = new[] { new GameObject("Tip").transform, new GameObject("Base").transform };
            trail.Sources[1].position = Vector3.up;
            go.SetActive(true);
            // The tip moves 0.5 along x each frame while the base stays at y=1, so three frames
            // give the trail a swept strip to triangulate.
            for (int i = 1; i <= 3; ++i)
            {
                trail.Sources[0].position = new Vector3(i * 0.5f, 0, 0);
                Host.Step();
            }

            // Triangles wound alike run each shared edge in opposite directions, so no directed
            // edge comes twice.
            var tris = go.GetComponent<MeshFilter>().mesh.triangles;
            Assert.NotEmpty(tris);
            // HashSet.Add returns false for an ordered pair already seen, which marks two
            // triangles running one edge the same way, that is, with opposite windings.
            var edges = new HashSet<(int, int)>();
            for (int t = 0; t < tris.Length; t += 3)
            {
                for (int e = 0; e < 3; ++e)
                    Assert.True(edges.Add((tris[t + e], tris[t + (e + 1) % 3])));
            }

            // Host.LastException records an error raised during a frame, so this checks that the
            // frame after Clear runs cleanly.
            trail.Clear();
            Host.Step();
            Assert.Null(Host.LastException);
        }

        [Fact]
        public void ACanceledTouchEndsAHoldAndTheReplayKeepsTheRecordedOrder()
        {
            using (var game = new TestGame())
            {
                game.Do("wait 5");
                // The loop sets every flag valued from Guide_EnemyAppear to Guide_EnemyKill, so it
                // depends on those guides being consecutive in the enum.
                for (var f = LocalBitFlags.Guide_EnemyAppear; f <= LocalBitFlags.Guide_EnemyKill; ++f)
                    f.Set();
                game.Do("tap NGUI/Layers/MainUI(Clone)/Button/StoryMode");
                game.Do("wait 2");
                game.Do("tap NGUI/Layers/StoryMode(Clone)/StageList/Stage_Easy/Stage_Button_01/Background");
                game.Do("wait 6");
                // The "show" output lists each object with its screen position; the pattern takes
                // the player touch box's two coordinates, which may be negative.
                var m = Regex.Match(game.Do("show Stage"), @"PlayerTouchBox\(Clone\) @ (-?\d+) (-?\d+)");
                var player = new Vector2(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
                // A full gauge removes an empty gauge as a reason for bullet time not to start;
                // the cancel case then depends only on the touch phase.
                Gun.Stage.BulletTime.RefillGauge();

                // An interrupted touch no longer holds the player, so no bullet time starts ...
                Host.FeedTouch(player, Vector2.zero, TouchPhase.Began);
                Host.FeedTouch(player, Vector2.zero, TouchPhase.Canceled);
                game.Do("wait 1");
                Assert.Equal(BulletStep.InGame, Gun.Stage.BulletTime.Step);
                // ... as a held one does.
                Host.Touch(player, 1f);
                // Host.Touch holds the point for 1 second before this read.
                var bullet = Gun.Stage.BulletTime;
                Assert.Equal(BulletStep.Bullet, bullet.Step);

                // In one frame an enemy in a free slot dies and another spawns there, among more
                // actions of that time: the replay keeps that order, so the first dies and the
                // second goes when the replay ends.
                int slot = 0;
                // Walks the slots from 0 to the first one with no spawned enemy.
                while (Gun.Stage.SpawnList.GetSpawnedNpc(slot) != null)
                    ++slot;
                var enemies = new[] { new GunGameData.EnemyDataT(), new GunGameData.EnemyDataT() };
                // The first spawn gets a frame of its own. The despawn and second spawn then share
                // one frame, and 20 empty actions pad the replay after them.
                bullet.AddBulletAction(new SpawnBulletAction { EnemyData = enemies[0], Index = slot });
                Host.Step();
                bullet.AddBulletAction(new DespawnBulletAction { Index = slot });
                bullet.AddBulletAction(new SpawnBulletAction { EnemyData = enemies[1], Index = slot });
                for (int i = 0; i < 20; ++i)
                    bullet.AddBulletAction(new BulletAction());
                // The dev flag is reached by reflection and reset in finally, so eight seconds of
                // waiting cannot end the stage with a death.
                var invincible = typeof(Gun).Assembly.GetType("GunStrider.GunDevCommand").GetProperty("Invincible");
                invincible.SetValue(null, true);
                try
                {
                    game.Do("wait 8");
                }
                finally
                {
                    invincible.SetValue(null, false);
                }
                // After the replay the step is back to InGame, and no enemy under the container
                // carries either of the two test data records.
                Assert.Equal(BulletStep.InGame, bullet.Step);
                Assert.DoesNotContain(GunSceneData.NpcContainer.GetComponentsInChildren<GunEnemy>(),
                    e => System.Array.IndexOf(enemies, e.Data) >= 0);
            }
        }

        [Fact]
        public void GradeCountsClearNoCivilianAndNoMiss()
        {
            // Worked grades: a default record scores 0. Point 100 with no misses and no civilian
            // kills scores 3, two misses bring it to 2, and a civilian kill on top brings it to 1.
            Assert.Equal(0, default(StageRecord).GetGrade());
            Assert.Equal(3, new StageRecord { Point = 100 }.GetGrade());
            Assert.Equal(2, new StageRecord { Point = 100, MissShot = 2 }.GetGrade());
            Assert.Equal(1, new StageRecord { Point = 100, MissShot = 2, NpcKill = 1 }.GetGrade());
        }

        [Fact]
        public void AchievementValueDecodesToCompletedAndRewardedSteps()
        {
            var account = new GunAccount();
            // Value packs completed step 3 and rewarded step 1, and decoding gives both back. An
            // id never set decodes as 0 completed.
            account.Achievements[7] = new AchievementStepInfo(3, 1).Value;
            var info = account.GetAchievementStepInfo(7);
            Assert.Equal(3, info.CompletedStep);
            Assert.Equal(1, info.RewardReceivedStep);
            Assert.Equal(0, account.GetAchievementStepInfo(8).CompletedStep);

            // The active step follows the last completed one; none once all are completed.
            var steps = new List<GunGameData.AchievementDataT>();
            for (int step = 1; step <= 4; ++step)
                steps.Add(new GunGameData.AchievementDataT { id = 7, step = step });
            // With 3 completed (1 rewarded), step 4 is active. Once 4 of 4 are completed, there is
            // no active step and null comes back.
            Assert.Equal(4, account.GetAchievementActiveStep(7, steps).step);
            account.Achievements[7] = new AchievementStepInfo(4, 4).Value;
            Assert.Null(account.GetAchievementActiveStep(7, steps));
        }

        [Fact]
        public void StringTableParsesQuotedCsvSwitchesLanguageAndSubstitutes()
        {
            // The header gives the ID column and then one column per language. The sheet also has
            // an empty KOR cell, a quoted comma, doubled quotes inside quotes, a blank line and a
            // quoted newline.
            var csv = "ID,ENG,KOR\r\n" +
                "_Translated,O,\r\n" +
                "Hello,\"Hi, {name}\",\"안녕 \"\"{name}\"\"\"\r\n" +
                "\r\n" +
                "Multi,\"one\ntwo\",하나\r\n";
            var table = LStringTable.Parse(csv);
            Assert.Equal(new[] { "ENG", "KOR" }, table.Languages);
            Assert.Equal("O", table.GetString("_Translated", "ENG"));
            // An empty cell reads as an empty string, not as a missing entry.
            Assert.Equal("", table.GetString("_Translated", "KOR"));

            table.SetLanguage("ENG");
            Assert.Equal("Hi, Ann", table.GetString("Hello", new LStringParam("name", "Ann")));
            // A null parameter returns the text unchanged, and an id with no row returns the id
            // itself.
            Assert.Equal("one\ntwo", table.GetString("Multi", (LStringParam)null));
            table.SetLanguage("KOR");
            // A non-string parameter value is substituted as its text, and doubled quotes from the
            // CSV come out single.
            Assert.Equal("안녕 \"7\"", table.GetString("Hello", new LStringParam("name", 7)));
            Assert.Equal("No_Such_Id", table.GetString("No_Such_Id", (LStringParam)null));
        }

        [Fact]
        public void UserNameValidatorCutsLongNamesAndDropsIllegalCharacters()
        {
            bool invalid;
            // A legal name passes unchanged, and invalid stays false.
            Assert.Equal("Gun Man_1", UserNameValidator.Validate("Gun Man_1", out invalid));
            Assert.False(invalid);
            // A 16-character name is cut to its first 12 characters and flagged.
            Assert.Equal("ABCDEFGHIJKL", UserNameValidator.Validate("ABCDEFGHIJKLMNOP", out invalid));
            Assert.True(invalid);
            // Brackets and the exclamation mark are dropped, leaving "ffred", and the name is
            // flagged.
            Assert.Equal("ffred", UserNameValidator.Validate("[ff]red!", out invalid));
            Assert.True(invalid);
        }

        [Fact]
        public void PlayerStatSumsGunShapeExtraAndAdvances()
        {
            // A minimal table: the default gun at level 1, Rifle at levels 1 and 2, Heart advance
            // at levels 1 and 2, and one shape.
            Gun.GameData = new GunGameData
            {
                GunData = new Dictionary<string, GunGameData.GunDataT>
                {
                    { "Default_1", new GunGameData.GunDataT { id = "Default_1", addAtk = 10 } },
                    { "Rifle_1", new GunGameData.GunDataT { id = "Rifle_1", addAtk = 20 } },
                    { "Rifle_2", new GunGameData.GunDataT { id = "Rifle_2", addAtk = 30, addSkillAtk = 5 } },
                },
                PlayerAdvanceData = new Dictionary<string, GunGameData.PlayerAdvanceDataT>
                {
                    { "Heart_1", new GunGameData.PlayerAdvanceDataT { id = "Heart_1", addHeart = 1 } },
                    { "Heart_2", new GunGameData.PlayerAdvanceDataT { id = "Heart_2", addHeart = 2 } },
                },
                PlayerData = new Dictionary<string, GunGameData.ShapeDataT>
                {
                    { "PC_Male", new GunGameData.ShapeDataT { id = "PC_Male", addExemption = 1 } },
                },
            };
            var account = new GunAccount();
            account.Guns["Default"] = 1;
            account.Guns["Rifle"] = 2;
            account.Advances["Heart"] = 2;
            account.Shapes.Add("PC_Male");

            // Rifle is owned at level 2, so the row for Rifle level 2 is chosen. No shape is
            // named, yet the exemption of 1 below shows PC_Male's data applied.
            var equipment = EquipmentData.FromInventory(account, "Rifle", null);
            var stat = PlayerStat.FromAccount(account, equipment.GunData, equipment.ShapeData, null, false);
            // Worked sums: atk 30 and skillAtk 5 come from Rifle level 2 alone, not added to the
            // default gun's 10. Heart 2 is the Heart level 2 row, not 1+2, and exemption 1 comes
            // from the shape.
            Assert.Equal(new[] { 30, 5, 2, 1 }, new[] { stat.atk, stat.skillAtk, stat.heart, stat.exemption });
            // The final true leaves the advances out, so heart drops to 0, while the extra
            // StatValues adds a gold bonus of 10.
            var withoutAdvance = PlayerStat.FromAccount(account, equipment.GunData, equipment.ShapeData,
                new GunGameData.StatValues { addGoldBonus = 10 }, true);
            Assert.Equal(new[] { 30, 0, 10 }, new[] { withoutAdvance.atk, withoutAdvance.heart, withoutAdvance.goldBonus });
            // The masked copy reads back the same heart value.
            Assert.Equal(2, (int)new PlayerStatXor(stat).heart);

            // A gun not owned falls back to the default one.
            Assert.Equal("Default_1", EquipmentData.FromInventory(account, "Shotgun", "PC_Male").GunData.id);
            // An unowned gun has no inventory row, and EquipmentData falls back to the default
            // gun's level 1.
            Assert.Null(account.GetInvenGunData("Shotgun"));
        }

        [Fact]
        public void LocalBitFlagsKeepTheGuidesInBits32To59()
        {
            Gun.LocalData = new GunLocalData();
            LocalBitFlags.NoSound.Set();
            foreach (LocalBitFlags flag in System.Enum.GetValues(typeof(LocalBitFlags)))
            {
                if (flag.ToString().StartsWith("Guide_"))
                    flag.Set();
            }
            Assert.True(LocalBitFlags.Guide_SkillShot.IsOn());
            Assert.True(LocalBitFlags.NoBgm.IsOff());
            // The developer commands reset and complete the tutorial with these masks.
            Assert.Equal(1UL << (int)LocalBitFlags.NoSound, Gun.LocalData.BitFlags & ~0x0FFFFFFF00000000UL);
            // The earlier mask shows bits 32 to 59 hold every Guide_ flag and nothing else but
            // NoSound, which sits outside them; keeping only the low 32 bits here clears all
            // guides.
            Gun.LocalData.BitFlags &= 0xFFFFFFFFUL;
            Assert.True(LocalBitFlags.Guide_SkillShot.IsOff());
            Assert.True(LocalBitFlags.NoSound.Get());
            LocalBitFlags.NoSound.Set(false);
            // Clearing NoSound, the last bit set, leaves the whole field zero.
            Assert.Equal(0UL, Gun.LocalData.BitFlags);
        }
    }
}
