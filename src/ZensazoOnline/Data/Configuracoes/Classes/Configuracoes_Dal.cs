using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Dal.ZensazoOnline.Data.Configuracoes.Classes
{
    /// <summary>
    /// Reads the web app's settings file, one &lt;Configuracao Chave="..." Valor="..." /&gt;
    /// element per setting.
    /// </summary>
    public class Configuracoes_Dal
    {
        /// <summary>
        /// The record whose key is chave. When ficheiro is empty, or the file or the key is
        /// missing, the record comes back with a null Valor.
        /// </summary>
        public Configuracoes_Model DevolveRegistoUnico(string ficheiro, string chave)
        {
            var registo = new Configuracoes_Model();
            if (string.IsNullOrEmpty(ficheiro) || !File.Exists(ficheiro)) return registo;

            var elemento = XDocument.Load(ficheiro).Descendants("Configuracao")
                .FirstOrDefault(e => (string)e.Attribute("Chave") == chave);
            if (elemento != null) registo.Valor = (string)elemento.Attribute("Valor");
            return registo;
        }
    }
}
