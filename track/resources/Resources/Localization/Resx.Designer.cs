using System.Resources;

namespace track.resources.Resources.Localization
{
    /// <summary>Strongly-typed access to the strings of Resx.resx.</summary>
    public static class Resx
    {
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("track.resources.Resources.Localization.Resx", typeof(Resx).Assembly);

        public static string VacationByGroup => ResourceManager.GetString("VacationByGroup");
    }
}
