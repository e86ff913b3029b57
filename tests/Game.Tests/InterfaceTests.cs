/*
 * Exercises single interface components outside any scene. Each test gets a component from
 * Build.Add by its type name and reaches its private fields through Build.Get and Build.Set by
 * field name. It then drives the component through its public methods, or by pressing its Button,
 * and checks the shown text, fill amounts, canvas group state and event callbacks. Every test
 * builds its own objects and depends on no other.
 */
using Example;
using Boot;
using General.Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class InterfaceTests
    {
        [Fact]
        public void BootLoadShowsWholePercentAndTogglesItsCanvas()
        {
            var boot = Build.Add<Interface_BootLoad>("Interface_BootLoad");
            // 0.567 must show "56%" and a fill of 0.56, so the fraction is cut down to a whole
            // percent rather than rounded to 57, and the bar is filled from that cut value.
            boot.SetProgress(0.567f);
            Assert.Equal("56%", Build.Get<Text>(boot, "_textProgress").text);
            Assert.Equal(0.56f, Build.Get<Image>(boot, "_imageFillAmount").fillAmount, 3);

            // The first toggle must disable the canvas and the second restore it, so each call
            // flips the state rather than setting it.
            boot.SwitchEnable();
            Assert.False(boot.IsEnable());
            boot.SwitchEnable();
            Assert.True(boot.IsEnable());
        }

        [Fact]
        public void PlayerHoverShowsNameHealthAndBarThenHides()
        {
            var hover = Build.Add<Interface_PlayerHover>("Interface_PlayerHover");
            var panel = Build.Get<CanvasGroup>(hover, "_panel");
            // Before any call the panel is fully transparent.
            Assert.Equal(0f, panel.alpha);

            hover.ShowPlayerInfo("Bob", 30, 120);
            Assert.Equal("Bob", hover.PlayerInfoComponent.NicknameText.text);
            Assert.Equal("30/120", hover.PlayerInfoComponent.HealthText.text);
            // The bar is health over maximum: 30 / 120 = 0.25.
            Assert.Equal(0.25f, hover.PlayerInfoComponent.HealthBar.fillAmount, 3);
            Assert.Equal(1f, panel.alpha);
            // Showing both makes the panel opaque and lets it take raycasts; hiding undoes both.
            Assert.True(panel.blocksRaycasts);

            hover.HidePlayerInfo();
            Assert.Equal(0f, panel.alpha);
            Assert.False(panel.blocksRaycasts);
        }

        [Fact]
        public void MobileWeaponViewPutsOneSpriteInEachView()
        {
            var view = Build.Add<Interface_MobileInput_WeaponView>("Interface_MobileInput_WeaponView");
            var collectors = new[] { Build.Add<WeaponViewCollector>("WeaponViewCollector"), Build.Add<WeaponViewCollector>("WeaponViewCollector") };
            Build.Set(view, "_collectors", collectors);
            // Three sprites for two collectors: each collector takes the sprite at its own index
            // and the third is left unused.
            var sprites = new[] { new Sprite { name = "rifle" }, new Sprite { name = "pistol" }, new Sprite { name = "spare" } };

            view.Set(sprites);

            Assert.Same(sprites[0], Build.Get<Image>(collectors[0], "_image").sprite);
            Assert.Same(sprites[1], Build.Get<Image>(collectors[1], "_image").sprite);
        }

        [Fact]
        public void RoomButtonShowsNameCountAndReportsItsClick()
        {
            var room = Build.Add<ButtonRoom>("ButtonRoom");
            ButtonRoom clicked = null;
            // The handler keeps the button the event passes, so the click can be checked to report
            // the room button itself.
            room.OnClickEvent += b => clicked = b;

            room.Init("Arena", 3, 12);
            Build.Get<Button>(room, "_button").Press();

            Assert.Equal("Arena", Build.Get<Text>(room, "_textNameRoom").text);
            Assert.Equal("3/12", Build.Get<Text>(room, "_textCountPlayer").text);
            // Like the player hover, the bar is current over maximum players: 3 / 12 = 0.25.
            Assert.Equal(0.25f, Build.Get<Image>(room, "_imageBar").fillAmount, 3);
            Assert.Same(room, clicked);
        }

        [Fact]
        public void PlayerCountButtonReportsItselfAndStartsWithoutOutline()
        {
            // The Button is put on the object before ButtonCountPlayer is added, so the new
            // component can find it there.
            var go = new GameObject("Count", typeof(Button));
            var count = go.AddComponent<ButtonCountPlayer>();
            count.SetCountPlayerMax(8);
            ButtonCountPlayer clicked = null;
            count.OnClickEvent += b => clicked = b;

            go.GetComponent<Button>().Press();

            Assert.False(count.ImageOutline.enabled);
            // The clicked button carries the maximum set before the press.
            Assert.Equal(8, clicked.CountPlayerMax);
        }

        [Fact]
        public void OutlineButtonReportsItsStateOnlyWhileEnabled()
        {
            var outline = Build.Add<SimpleButtonOutline>("SimpleButtonOutline");
            var button = Build.Get<Button>(outline, "_button");
            var reports = new System.Collections.Generic.List<bool>();
            outline.OnClickEvent += (_, state) => reports.Add(state);

            // Pressed before SetEnabled the button still reports, with state false; after
            // SetEnabled(true) it reports true; once the component itself is disabled a press adds
            // nothing.
            button.Press();
            outline.SetEnabled(true);
            button.Press();
            outline.enabled = false;
            button.Press();

            Assert.Equal(new[] { false, true }, reports);
            // Disabling the component leaves the outline image shown as SetEnabled(true) left it.
            Assert.True(Build.Get<Image>(outline, "_outline").enabled);
        }
    }
}
