// Jobs of the start menu, each run through the example as a user runs it.
using Xunit;

public class StartMenuTests
{
    [Fact]
    public void ConfirmedNameIsShownAndAnEmptyNameIsPlayer()
    {
        using (GameProcess game = GameProcess.Game())
        {
            game.Send("type NameInputField Ann", "click ConfirmNameButton");
            game.WaitFor("PlayerNameText: Player Name: Ann");
            // Typing with no text empties the field, and an empty name falls back to Player.
            game.Send("type NameInputField", "click ConfirmNameButton");
            game.WaitFor("PlayerNameText: Player Name: Player");
        }
    }

    [Fact]
    public void EachMenuHidesTheStartMenuAndBackOrCancelReturns()
    {
        using (GameProcess game = GameProcess.Game())
        {
            game.Send("click HostButton");
            game.WaitFor("[CreateServerButton]");
            Assert.DoesNotContain("[HostButton]", game.Show());
            game.Send("click BackButton");
            game.WaitFor("[HostButton]");
            Assert.DoesNotContain("[CreateServerButton]", game.Show());

            game.Send("click DirectConnectionButton");
            game.WaitFor("[ConfirmConnectButton]");
            // The Cancel key closes a menu just as the back button does.
            game.Send("press Cancel");
            game.WaitFor("[HostButton]");
            Assert.DoesNotContain("[ConfirmConnectButton]", game.Show());

            game.Send("click OptionButton");
            game.WaitFor("[FullscreenButton]");
            Assert.DoesNotContain("[HostButton]", game.Show());
            game.Send("press Cancel");
            game.WaitFor("[HostButton]");
        }
    }

    [Fact]
    public void HostSettingsClampTypedNumbersAndFollowSlidersToggleAndDropdowns()
    {
        using (GameProcess game = GameProcess.Game())
        {
            // 99 lies above the slider's 0..10 range, so it is clamped to 10 and the input field
            // is rewritten to match.
            game.Send("click HostButton", "type BotSizeSlider/InputField 99", "set PickupSizeSlider 3");
            game.WaitFor("BotSizeSlider: 10 of 0..10");
            string screen = game.Show();
            Assert.Contains("BotSizeSlider: 10 of 0..10\n      InputField: [10]", screen);
            Assert.Contains("PickupSizeSlider: 3 of 0..10\n      InputField: [3]", screen);
            // Auto-respawn starts checked. When it is unchecked the Checkmark line is gone and
            // CreateServerButton follows directly.
            Assert.Contains("[AutoRespawnButton]\n      Checkmark: X", screen);

            game.Send("click AutoRespawnButton");
            Assert.Contains("[AutoRespawnButton]\n    [CreateServerButton]", game.Show());
            game.Send("click AutoRespawnButton");
            Assert.Contains("[AutoRespawnButton]\n      Checkmark: X", game.Show());

            // Dropdown options only appear once the button is opened, and picking one closes the
            // list again.
            game.Send("click ServerSizeButton");
            game.WaitFor("[ServerSize16]");
            game.Send("click ServerSize16", "click GameTypeButton", "click GameTypeTeamDeathmatch", "click BotLevelButton", "click BotLevelHard");
            game.WaitFor("BotLevelText: Hard");
            screen = game.Show();
            Assert.Contains("ServerSizeText: 16", screen);
            Assert.Contains("GameTypeText: Team Deathmatch", screen);
            Assert.DoesNotContain("[ServerSize16]", screen);
        }
    }

    [Fact]
    public void FullscreenResolutionAndVolumeOptions()
    {
        using (GameProcess game = GameProcess.Game())
        {
            game.Send("click OptionButton", "click FullscreenButton");
            // Fullscreen starts on, so the first click turns it off. The missing Checkmark then
            // puts ResolutionMenu right after the button.
            game.WaitFor("fullscreen: False");
            game.Send("wait 0.1");
            Assert.Contains("[FullscreenButton]\n    ResolutionMenu", game.Show());
            game.Send("click ResolutionButton", "click ResolutionPanel/0");
            game.WaitFor("ResolutionText: 800 x 600");
            Assert.Contains("resolution: 800 x 600", game.Show());
            game.Send("click FullscreenButton", "wait 0.1");
            string screen = game.Show();
            Assert.Contains("[FullscreenButton]\n      Checkmark: X", screen);
            // Turning fullscreen back on sets 1920 x 1080 in place of the 800 x 600 chosen above,
            // and it locks the resolution button.
            Assert.Contains("fullscreen: True, resolution: 1920 x 1080", screen);
            Assert.Contains("[ResolutionButton] (locked)", screen);
            game.Send("set VolumeSlider 0.25");
            game.WaitFor("volume: 0.25");
        }
    }

    [Fact]
    public void QuitButtonEndsTheProgram()
    {
        using (GameProcess game = GameProcess.Game())
        {
            game.Send("click QuitButton");
            // Quitting must end the game process itself, not just close a menu.
            Assert.True(game.Exited(10));
        }
    }
}
