// Stand-in for the licensing service, an outside service that is not rebuilt here. It never
// activates the product: State is never Full.
namespace SelsaRen.Activation
{
    public enum SelsaRenProductId
    {
        SQLManage
    }

    public enum ActivationState
    {
        NotActivated,
        Full
    }

    /// <summary>
    /// The product that the licence checks are made for.
    /// </summary>
    public class ProductInfo
    {
        private static readonly ProductInfo m_instance = new ProductInfo();

        public static ProductInfo Instance
        {
            get { return m_instance; }
        }

        public void Initialize(SelsaRenProductId productId, object settings)
        {
        }
    }

    /// <summary>
    /// Licence state of the product; this stand-in always refuses activation.
    /// </summary>
    public class ActivationManager
    {
        private static readonly ActivationManager m_instance = new ActivationManager();

        public static ActivationManager Instance()
        {
            return m_instance;
        }

        public ActivationState State
        {
            get { return ActivationState.NotActivated; }
        }
    }
}
