using ExitGames.Client.Photon;
using Photon;
using UnityEngine;

/// <summary>
/// Runs the bot settings list of the server creation menu: number of bots and difficulty, each a
/// stepper that wraps around. InitButtons reads both values from CustomPlayerPrefs, defaulting to
/// -1 bots and difficulty 0, and adds the two settings. Each step writes the new value straight
/// back.
/// </summary>
public class ServerBotSettings : OptionsList
{
    public int numberBots = 0, difficulty = 0;
    public UILabel botSettingsTitle;

    public void InitButtons()
    {
        if (_slots.Count != 0)
            ClearAll();

        numberBots = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ServerCreationBotCount, -1);
        difficulty = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ServerCreationBotDifficulty, 0);
        botSettingsTitle.text = I2.Loc.ScriptLocalization.Menu_Bots_BotSettingsButton.ToUpper();

        AddSetting(I2.Loc.ScriptLocalization.Menu_Bots_BotSettings_NumberOfBots, (i) => IncrementNumberOfBots(i), () => NumberOfBotsValue());
        AddSetting(I2.Loc.ScriptLocalization.Menu_Bots_BotSettings_Difficulty, (i) => IncrementDifficulty(i), () => DifficultyValue());
    }

    private void IncrementNumberOfBots(int i)
    {
        numberBots += i;

        // The range is -1 to MaxNumberOfBots - 1 and wraps both ways. Stepping down from -1 gives
        // MaxNumberOfBots - 1, and stepping up from MaxNumberOfBots - 1 gives -1.
        if (numberBots < -1)
        {
            numberBots = BotSettings.MaxNumberOfBots - 1;
        }
        else if (numberBots >= BotSettings.MaxNumberOfBots)
        {
            numberBots = -1;
        }

        CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.ServerCreationBotCount, numberBots);
    }

    private string NumberOfBotsValue()
    {
        // -1 is shown as the fill-slots text instead of a number.
        if (numberBots == -1)
            return I2.Loc.ScriptLocalization.Menu_Bots_BotSettings_FillSlots;
        
        return numberBots.ToString();
    }

    private void IncrementDifficulty(int i)
    {
        difficulty += i;

        // Difficulty cycles 0, 1, 2: stepping up from 2 gives 0 and down from 0 gives 2.
        if (difficulty < 0)
        {
            difficulty = 2;
        }
        else if (difficulty > 2)
        {
            difficulty = 0;
        }

        CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.ServerCreationBotDifficulty, difficulty);
    }

    private string DifficultyValue()
    {
        switch (difficulty)
        {
            case 0: return I2.Loc.ScriptLocalization.Menu_Bots_Difficulty_Easy;
            case 1: return I2.Loc.ScriptLocalization.Menu_Bots_Difficulty_Medium;
            case 2: return I2.Loc.ScriptLocalization.Menu_Bots_Difficulty_Hard;
            // Any value outside 0 to 2, such as a bad stored pref, reads as Easy.
            default: return I2.Loc.ScriptLocalization.Menu_Bots_Difficulty_Easy;
        }
    }
}
