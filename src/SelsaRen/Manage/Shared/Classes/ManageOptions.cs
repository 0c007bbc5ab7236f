namespace SelsaRen.Manage.Shared.Classes
{
    /// <summary>
    /// The options of the product that reports to telemetry.
    /// </summary>
    public class ManageOptions
    {
        private static readonly ManageOptions m_instance = new ManageOptions();

        private ManageOptions()
        {
        }

        public static ManageOptions Instance
        {
            get { return m_instance; }
        }
    }
}
