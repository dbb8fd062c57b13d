using ZwSoft.ZwCAD.Runtime;

namespace CydaRia.Vertical.T6
{
    /// <summary>
    /// Each road command runs the same drawing routine, with only the configuration group in
    /// T-6.ini changing.
    /// </summary>
    public class T6_cmd : CydaRia_Vertical_cmd
    {
        [CommandMethod("T6_MainRoad")]
        public static void DrawMainRoad()
        {
            T6_cmd cmd = new T6_cmd();
            cmd.Run("[MainRoad]");
        }
        [CommandMethod("T6_MinorRoad")]
        public static void DrawMinorRoad()
        {
            T6_cmd cmd = new T6_cmd();
            cmd.Run("[MinorRoad]");
        }
        [CommandMethod("T6_TramTracks")]
        public static void DrawTramTracks()
        {
            T6_cmd cmd = new T6_cmd();
            cmd.Run("[TramTracks]");
        }

        /// <summary>
        /// All three commands report the main-road name, so they share one command name and help
        /// topic.
        /// </summary>
        public override string cmdname()
        {
            return "T6_MainRoad";
        }

        public override string helpID()
        {
            return "T6_MainRoad";
        }

        private T6_cmd() : base(new VTexts()) { }

        private void Run(string group)
        {
            // Init must succeed before the texts and settings it prepares can be used.
            if (Init() != ErrorStatus.OK)
                return;
            Road.Draw(T6_cfgs.Get(group), texts);
        }
    }
}
