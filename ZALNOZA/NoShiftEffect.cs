/*
 * A Xamarin.Forms effect that resolves, by its id string, to the platform effect registered as
 * "ZALNOZA.NoShiftEffect".
 */
namespace ZALNOZA
{
    public class NoShiftEffect : Xamarin.Forms.RoutingEffect
    {
        public NoShiftEffect() : base("ZALNOZA.NoShiftEffect")
        {
        }
    }
}
