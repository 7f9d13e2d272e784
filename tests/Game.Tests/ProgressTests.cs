using System.Collections.Generic;
using System.IO;
using Prime31;
using UnityEngine;
using Xunit;
using Part = SkinController.SkinPartType;

namespace Game.Tests
{
    // J24: saved progress (IntEnc, SPlayerPrefs, PlayerInfo.Serrialize/DeSerialize) and the anti-cheat reset.
    public class ProgressTests : Scene
    {
        public override void Dispose()
        {
            IAP.ResetTest();
            base.Dispose();
        }

        // Plays the "0_InitMenu" scene's part for the load: the avatar catalogue in Resources, a SkinController
        // with the outfits Dress00 (skin 0, part 1) and Dress01 (skin 1, part 2), then the PlayerInfo with its
        // star-cost curve, whose Awake loads the progress and brings up the GameController on the way.
        static PlayerInfo Start()
        {
            AvatarController avatars = Engine.NewPrefab("AvatarController").AddComponent<AvatarController>();
            avatars.charAvatars = new[]
            {
                new AvatarController.CharShopInfo(false) { defaultViewCharacter = "Runner" },
                new AvatarController.CharShopInfo(false) { defaultViewCharacter = "Ninja" },
            };
            Resources.Register("Avatar/AvatarController", avatars.gameObject);

            GameObject scene = new GameObject("InitMenu");
            scene.SetActive(false);
            SkinController skins = scene.AddComponent<SkinController>();
            Scene.Set(skins, "skinsList", new List<SkinController.SkinInfo> { Skin(0, "Dress00"), Skin(1, "Dress01") });
            Scene.Set(skins, "skinPartInfos", new List<SkinController.SkinPartInfo>
            {
                new SkinController.SkinPartInfo { skinID = 1, name = "Shirt00", parentSkin = "Dress00", skinPartType = Part.BODY },
                new SkinController.SkinPartInfo { skinID = 2, name = "Shirt01", parentSkin = "Dress01", skinPartType = Part.BODY },
            });
            PlayerInfo player = scene.AddComponent<PlayerInfo>();
            Scene.Set(player, "levelCostCurve", new AnimationCurve(new Keyframe(0f, 3f)));
            scene.SetActive(true);
            return player;
        }

        static SkinController.SkinInfo Skin(int id, string name)
        {
            var skin = new SkinController.SkinInfo { skinID = id, skinName = name, skinParts = new List<SkinController.SkinPartInfo>() };
            skin.shopInfo.name = name;
            return skin;
        }

        // A second run of the game: a fresh stand-in state over the same save folder.
        static PlayerInfo Restart()
        {
            Engine.Reset();
            return Start();
        }

        static int[] Balances(PlayerInfo p)
        {
            return new int[] { p.souls, p.gems, p.trophy };
        }

        // The PlayerPrefs key SPlayerPrefs stored its value under: the entry its write added to its key list.
        static string StoredKey(System.Action write)
        {
            string before = PlayerPrefs.GetString("sp_keys", "");
            write();
            return PlayerPrefs.GetString("sp_keys", "").Substring(before.Length).TrimStart(';');
        }

        [Fact]
        public void ProgressSavedByOnePlayerInfoIsLoadedByTheNext()
        {
            PlayerInfo first = Start();

            // First run: the start boost, 100 trophies, level 1, character 0 in Dress00.
            Assert.Equal(new[] { 1000, 5, 100 }, Balances(first));
            Assert.Equal(1, first.level);
            Assert.Equal(3, first.levelStarCost);
            Assert.Equal(0, (int)first.currentCharacter);
            Assert.Equal(0, (int)first.currentSkin);
            Assert.True(first.IsCharacterOpened(0));
            Assert.False(first.IsCharacterOpened(1));
            Assert.Equal(1, (int)first.skinParts[Part.BODY]);
            Assert.True(SkinController.Instance.GetSkin("Dress00").shopInfo.isOpened);
            Assert.False(SkinController.Instance.GetSkinPart(2).shopInfo.isOpened);

            // Play: a level-up with one star over, earnings, a new character and outfit worn.
            first.AddStarAndSerrialize(4f, false);
            first.souls = 4321;
            first.gems = 17;
            first.trophy = 250;
            first.spendsouls = 900;
            first.UnlockCharacter(1);
            first.currentCharacter = 1;
            SkinController.Instance.GetSkinPart(2).shopInfo.isOpened = true;
            SkinController.Instance.GetSkin("Dress01").shopInfo.isOpened = true;
            first.currentSkin = 1;
            first.skinParts[Part.BODY] = 2;
            first.Serrialize(true);

            PlayerInfo next = Restart();
            Assert.Equal(new[] { 4321, 17, 250 }, Balances(next));
            Assert.Equal(900, (int)next.spendsouls);
            Assert.Equal(2, next.level);
            Assert.Equal(1f, next.stars);
            Assert.Equal(1, (int)next.currentCharacter);
            Assert.Equal(1, (int)next.currentSkin);
            Assert.True(next.IsCharacterOpened(1));
            Assert.True(GameController.Instance.avatarController.charAvatars[1].isOpened);
            Assert.Equal(2, (int)next.skinParts[Part.BODY]);
            Assert.True(SkinController.Instance.GetSkinPart(2).shopInfo.isOpened);
            Assert.True(SkinController.Instance.GetSkin("Dress01").shopInfo.isOpened);
        }

        [Fact]
        public void IntEncArithmeticAndRoundTripThroughSPlayerPrefs()
        {
            IntEnc souls = 1000;
            souls += 250;
            souls -= 1300;
            Assert.Equal(-50, (int)souls);
            Assert.Equal("-50", souls.ToString());
            IntEnc truncated = 7.9f;
            Assert.Equal(7, truncated.GetValue());
            Assert.True(new IntEnc(7) == truncated);
            // The shared zero is not changed by arithmetic on a field that started from it.
            IntEnc gems = IntEnc.IntEncZero;
            gems += 3;
            Assert.Equal(new[] { 3, 0 }, new int[] { gems, IntEnc.IntEncZero });

            souls.SerializeStr("souls");
            new IntEnc(int.MaxValue).SerializeStr("big");
            SPlayerPrefs.SetFloat("stars", 2.5f);
            SPlayerPrefs.SetString("purchased", "inp");
            PlayerPrefs.SetInt("skins", 3);
            SPlayerPrefs.Save();
            string file = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"));
            Assert.DoesNotContain("purchased", file);
            Assert.DoesNotContain("-50", file);

            Engine.Reset();
            Assert.Equal(-50, (int)IntEnc.DeSerializeFromStr("souls", 1));
            Assert.Equal(int.MaxValue, (int)IntEnc.DeSerializeFromStr("big", 1));
            Assert.Equal(1, (int)IntEnc.DeSerializeFromStr("never", 1));
            Assert.Equal(2.5f, SPlayerPrefs.GetFloat("stars", 0f));
            Assert.Equal("inp", SPlayerPrefs.GetString("purchased"));

            // DeleteAll drops the secured keys only.
            SPlayerPrefs.DeleteAll();
            Assert.Equal(7, (int)IntEnc.DeSerializeFromStr("souls", 7));
            Assert.Equal("", SPlayerPrefs.GetString("purchased"));
            Assert.Equal(3, PlayerPrefs.GetInt("skins", 0));
        }

        [Fact]
        public void TamperedOrForeignStoredValueReadsAsTheDefault()
        {
            string souls = StoredKey(() => SPlayerPrefs.SetInt("souls", 50));
            string gems = StoredKey(() => SPlayerPrefs.SetInt("gems", 9));
            string name = StoredKey(() => SPlayerPrefs.SetString("name", "12"));
            Assert.Equal(50, SPlayerPrefs.GetInt("souls", -1));

            // Another key's value copied over, a value of another type, a plain number, a flipped byte.
            PlayerPrefs.SetString(souls, PlayerPrefs.GetString(gems));
            Assert.Equal(-1, SPlayerPrefs.GetInt("souls", -1));
            Assert.Equal(-1, SPlayerPrefs.GetInt("name", -1));
            PlayerPrefs.SetString(gems, "999999");
            Assert.Equal(-1, SPlayerPrefs.GetInt("gems", -1));
            string cipher = PlayerPrefs.GetString(name);
            PlayerPrefs.SetString(name, (cipher[0] == 'A' ? 'B' : 'A') + cipher.Substring(1));
            Assert.Equal("none", SPlayerPrefs.GetString("name", "none"));

            // Through the game: a saved soul balance replaced by the saved gems loads as the start amount.
            PlayerInfo player = Start();
            player.souls = 4000;
            player.Serrialize(true);
            Engine.Reset();
            PlayerPrefs.SetString(souls, PlayerPrefs.GetString(gems));
            Assert.Equal(new[] { 1000, 5, 100 }, Balances(Start()));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AntiCheatResetsANonPayerAboveAHundredMillion(bool paid)
        {
            PlayerInfo player = Start();
            player.AddStarAndSerrialize(4f);
            player.UnlockCharacter(1);
            player.souls = 5000;
            player.trophy = 120;
            if (paid)
            {
                // What InApp.OnMakePurchase writes on a successful purchase.
                SPlayerPrefs.SetString("purchased", "inp");
            }
            else
            {
                // Billing answers unpaid: the attempt leaves no flag.
                InApp.Instance.PurchaceConsumable("srmo.gems.pack1", null, false);
            }

            // A memory edit, caught at the next save (as after a shop press)...
            player.gems = 100000001;
            player.Serrialize(true);
            Assert.Equal(paid ? new[] { 5000, 100000001, 120 } : new[] { 0, 0, 0 }, Balances(player));
            Assert.Equal(paid ? 1 : 0, SPlayerPrefs.GetInt("startBoost", 0));

            // ...and a forged save, caught on load: a non-payer starts over.
            new IntEnc(300000000).SerializeStr("trophy");
            PlayerInfo next = Restart();
            Assert.Equal(paid ? new[] { 5000, 100000001, 300000000 } : new[] { 1000, 5, 0 }, Balances(next));
            Assert.Equal(paid ? 2 : 1, next.level);
            Assert.Equal(3, next.levelStarCost);
            Assert.Equal(paid, next.IsCharacterOpened(1));
        }
    }
}
