namespace Core
{
    /// <summary>
    /// The root control of a state's screen, as the state sees it: it hands the state's fields their
    /// controls (by id), receives the state's events, is laid out again on activation and is drawn each GUI pass.
    /// </summary>
    public interface GuiLayout
    {
        void PropagateState(State state);

        /// <summary>
        /// The flag is passed by reference so the layout can report back that the event was
        /// handled.
        /// </summary>
        void DispatchEvent(object controlEvent, ref bool isEventConsumed);

        void InvokeLayout();

        void Draw();

        System.Action LayoutChanged { get; set; }

        TType GetControlById<TType>(string id) where TType : Magic.Gui.Unity.Controls.Control;
    }
}
