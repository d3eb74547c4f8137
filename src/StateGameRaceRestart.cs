/// <summary>
/// On activation, resets the race mode to a fresh, non-replay training session with a skier added,
/// then hands over at once to the racing state.
/// </summary>
public class StateGameRaceRestart : State
{
    public override void OnActivate()
    {
        base.OnActivate();

        ModeGameRace mode = State.EnsureRoot<ModeGameRace>();

        mode.SetUpTrainingSession();
        mode.SetReplayMode(false);
        mode.AddSkier(false);

        finished();
    }

    protected new void GetLoadingPhase()
    {
        if (!State.EnsureRoot<StateLoading>().IsActive())
            State.EnsureRoot<ModePlay>().ExitToMenu();
    }

    private void finished()
    {
        OnPreUpdate<StateGameRaceRacing>();
    }
}
