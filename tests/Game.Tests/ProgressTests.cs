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
        // A next start of the game over the same save folder.
        static PlayerInfo Restart()
        {
            Engine.Reset();
            StartGame();
            return PlayerInfo.Instance;
        }

        static int[] Balances(PlayerInfo p)
        {
            return new int[] { p.souls, p.gems, p.trophy };
        }

        // The PlayerPrefs key SPlayerPrefs stores a key's value under.
        static string StoredKey(string key)
        {
            return (string)typeof(SPlayerPrefs).GetMethod("StoredKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { key });
        }

        [Fact]
        public void J24_ProgressSavedByOneStartIsLoadedByTheNext()
        {
            StartGame();
            PlayerInfo first = PlayerInfo.Instance;
            // First run: the start boost, 100 trophies, level 1, the character in Dress00, the cap not bought.
            Assert.Equal(new[] { 1000, 5, 100 }, Balances(first));
            Assert.Equal(1, first.level);
            Assert.Equal(1, (int)first.skinParts[Part.BODY]);
            Assert.False(SkinController.Instance.GetSkinPart(3).shopInfo.isOpened);

            // Play: a level-up with one star over, earnings, the cap bought and worn.
            first.AddStarAndSerrialize(4f, false);
            first.souls = 4321;
            first.gems = 17;
            first.trophy = 250;
            first.spendsouls = 900;
            SkinController.Instance.GetSkinPart(3).shopInfo.isOpened = true;
            first.skinParts[Part.HAT] = 3;
            first.Serrialize(true);

            PlayerInfo next = Restart();
            Assert.Equal(new[] { 4321, 17, 250 }, Balances(next));
            Assert.Equal(900, (int)next.spendsouls);
            Assert.Equal(2, next.level);
            Assert.Equal(1f, next.stars);
            Assert.Equal(3, (int)next.skinParts[Part.HAT]);
            Assert.True(SkinController.Instance.GetSkinPart(3).shopInfo.isOpened);
            Assert.DoesNotContain("Exception", log.ToString());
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

            // DeleteAll drops every key, the plain ones too.
            SPlayerPrefs.DeleteAll();
            Assert.Equal(7, (int)IntEnc.DeSerializeFromStr("souls", 7));
            Assert.Equal("", SPlayerPrefs.GetString("purchased"));
            Assert.Equal(0, PlayerPrefs.GetInt("skins", 0));
        }

        [Fact]
        public void TamperedOrForeignStoredValueReadsAsTheDefault()
        {
            SPlayerPrefs.SetInt("souls", 50);
            SPlayerPrefs.SetInt("gems", 9);
            SPlayerPrefs.SetString("name", "12");
            string souls = StoredKey("souls"), gems = StoredKey("gems"), name = StoredKey("name");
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
            StartGame();
            PlayerInfo.Instance.souls = 4000;
            PlayerInfo.Instance.Serrialize(true);
            Engine.Reset();
            PlayerPrefs.SetString(souls, PlayerPrefs.GetString(gems));
            Assert.Equal(new[] { 1000, 5, 100 }, Balances(Restart()));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AntiCheatResetsANonPayerAboveAHundredMillion(bool paid)
        {
            StartGame();
            PlayerInfo player = PlayerInfo.Instance;
            player.AddStarAndSerrialize(4f);
            player.souls = 5000;
            player.trophy = 120;
            // A purchase: billing answers unpaid unless the store says it is paid.
            if (paid) IAP.SetTestPurchaseResult("srmo.gems.pack1", true);
            InApp.Instance.PurchaceConsumable("srmo.gems.pack1", null, false);

            // A memory edit, caught at the next save (as after a shop press)...
            player.gems = 100000001;
            player.Serrialize(true);
            Assert.Equal(paid ? new[] { 5000, 100000001, 120 } : new[] { 0, 0, 0 }, Balances(player));
            Assert.Equal(paid ? 1 : 0, SPlayerPrefs.GetInt("startBoost", 0));

            // ...and a forged save, caught on load: a non-payer starts over.
            new IntEnc(300000000).SerializeStr("trophy");
            PlayerInfo next = Restart();
            // (the main menu keeps gems to 99999)
            Assert.Equal(paid ? new[] { 5000, 99999, 300000000 } : new[] { 1000, 5, 0 }, Balances(next));
            Assert.Equal(paid ? 2 : 1, next.level);
            Assert.Equal(3, next.levelStarCost);
            // The next start after a reset runs clean (its saved challenges went with the rest).
            Restart();
            Assert.DoesNotContain("Exception", log.ToString());
        }
    }
}
