namespace Dal.ZensazoOnline.Data.Configuracoes.Classes
{
    /// <summary>
    /// One setting of the settings file.
    /// </summary>
    public class Configuracoes_Model
    {
        public string Valor { get; set; }
    }
}
