namespace GarreDor.Common
{
    public static class GlobalVariables
    {
    }
}
