using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : Scene
    {
        public StartTests()
        {
            typeof(LoadMenu).GetField("wasLoaded", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
            Scenes.Register();
        }

        [Fact]
        public void J1_boot_loads_InitMenu_loads_the_saved_progress_and_shows_the_main_menu()
        {
            SPlayerPrefs.SetInt("startBoost", 1);
            new IntEnc(1234).SerializeStr("souls");
            LoadMenu load = Scenes.BuildBoot();

            Engine.Run(3f);

            Assert.True(load == null);
            Assert.Equal(GameController.GameState.GAME_MAIN_MENU, GameController.Instance.gameState);
            Assert.Equal(1234, (int)PlayerInfo.Instance.souls);
            Assert.True(AbstractMenu.GetMainMenu().isShow);
        }

        [Fact]
        public void Engine_timing_and_lifetime_as_the_loader_uses_them()
        {
            GameObject loader = new GameObject("Loader");
            loader.SetActive(false);
            LoadMenu load = loader.AddComponent<LoadMenu>();
            GameObject bar = new GameObject("Bar");
            bar.transform.SetParent(loader.transform);
            Set(load, "loadingBar", Scenes.Blank(bar.AddComponent<LoadingBar>()));
            Set(load, "delay", 1f);
            loader.SetActive(true);

            // Invoke waits its delay in scaled time, and a stopped clock holds it back.
            Time.timeScale = 0f;
            Engine.Run(2f);
            Assert.Null(Get(load, "async"));
            Time.timeScale = 1f;
            Engine.Run(0.9f);
            Assert.Null(Get(load, "async"));
            Engine.Run(0.2f);
            Assert.NotNull(Get(load, "async"));

            // The coroutine waits on the scene load; the loader's Destroy takes effect at the end of its frame.
            Engine.Run(2f);
            Assert.True(loader == null);
            Assert.True(GameController.IsExist);
        }

        [Fact]
        public void Instantiate_points_references_inside_the_clone_at_the_clone()
        {
            GameObject prefab = Engine.NewPrefab("Loader");
            GameObject barObject = Engine.NewPrefab("Bar");
            barObject.transform.SetParent(prefab.transform);
            LoadingBar bar = barObject.AddComponent<LoadingBar>();
            LoadMenu load = prefab.AddComponent<LoadMenu>();
            Set(load, "loadingBar", bar);
            Set(load, "delay", 5f);
            RectTransform outside = new GameObject("Outside").AddComponent<RectTransform>();
            Set(bar, "progressBar", outside);
            Set(bar, "backGround", outside);

            LoadMenu clone = Object.Instantiate(load);

            LoadingBar cloneBar = (LoadingBar)Get(clone, "loadingBar");
            Assert.NotSame(bar, cloneBar);
            Assert.Same(clone.transform, cloneBar.transform.parent);
            Assert.Same(outside, Get(cloneBar, "progressBar"));
            Assert.Equal("Loader(Clone)", clone.name);
            // The clone's Awake ran (it hid its zero-progress bar); the prefab's never runs.
            Assert.False(cloneBar.gameObject.activeSelf);
            Assert.True(barObject.activeSelf);
        }
    }
}
