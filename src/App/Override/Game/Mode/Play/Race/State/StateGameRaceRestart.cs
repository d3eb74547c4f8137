public class StateGameRaceRestart : State
{
    public override void OnActivate()
    {
        base.OnActivate();

        ModeGameRace mode = core<ModeGameRace>();

        mode.SetUpTrainingSession();
        mode.SetReplayMode(false);
        mode.AddSkier(false);

        finished();
    }

    protected new void GetLoadingPhase()
    {
        if (!core<StateLoading>().IsActive())
            core<ModePlay>().ExitToMenu();
    }

    private void finished()
    {
        RequestState<StateGameRaceRacing>();
    }
}
