/*
 * Plain data holders for a tools package and its folders, with no behaviour of their own.
 */
namespace ZallaVo.Installer.V2
{
    public class ToolsPaket
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string RootPfad { get; set; }

        public bool Auswahl { get; set; } = true;

        /// <summary>
        /// The nullable flags leave room for an unset state distinct from false.
        /// </summary>
        public bool? IstPflicht { get; set; }

        public bool? IstModul { get; set; }

        public bool? IstBibliothek { get; set; }

        public bool? IstKundenModul { get; set; }
    }

    public class ToolsPaketOrdner
    {
        public int Id { get; set; }

        public string PaketName { get; set; }

        public string Name { get; set; }

        public bool? Bereinigen { get; set; }

        public string DateiFilter { get; set; }
    }
}
