namespace ColorPicking
{
    /// <summary>
    /// The owner of list buttons: told when one of them is confirmed and when one changes its state.
    /// </summary>
    public interface iH
    {
        void A(ListButton button);

        void a(ListButton button);
    }
}
