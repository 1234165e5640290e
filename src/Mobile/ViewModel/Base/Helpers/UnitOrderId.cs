namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public enum UnitOrderId
    {
        /// <summary>
        /// None is -1, so Robbery is 0 and the default value.
        /// </summary>
        None = -1,
        Robbery, //ограбление
        Occupation, //захват
        Reinforcement, //подкрепление
        Intelligence, //разведка
        Return, //возврат
        Bunker, //бункер
        Traiding
    }
}
