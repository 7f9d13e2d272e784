using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : Scene
    {
        [Fact]
        public void J1_boot_loads_InitMenu_loads_the_saved_progress_and_shows_the_main_menu()
        {
            // Progress is saved before the start, so the 1234 souls below can only come from the
            // boot's load.
            SPlayerPrefs.SetInt("startBoost", 1);
            new IntEnc(1234).SerializeStr("souls");

            StartGame();

            Assert.True(Object.FindObjectOfType<LoadMenu>() == null);
            Assert.Equal(GameController.GameState.GAME_MAIN_MENU, GameController.Instance.gameState);
            Assert.Equal(1234, (int)PlayerInfo.Instance.souls);
            Assert.True(AbstractMenu.GetMainMenu().isShow);
        }
    }
}
