using Magic.Game.Common.RemoteControl;
using Magic.Game.Common.User;
using Magic.Game.Common.World;
using Magic.Game.DriftAbout.Came;
using Magic.Game.DriftAbout.Sports;
using Magic.Game.DriftAbout.User;
using Magic.Game.DriftAbout.World.Gui;
using Magic.Game.DriftAbout.World.Logic;
using Magic.Game.DriftAbout.World.Missions;
using Magic.Game.DriftAbout.World.Police;
using Magic.Game.DriftAbout.World.Rally;
using Magic.Game.DriftAbout.World.RedLight;
using Magic.Game.DriftAbout.World.UI;
using Magic.Gui.Unity;

public class StateGameOptions : State
{
}
