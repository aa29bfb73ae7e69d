namespace IxvoZa.Core
{
    public enum ApiTiposRetorno
    {
        Data,
        DataArray
    }

    public class ApiRetorno
    {
        public bool verdadeiro { get; set; }
        public string mensagem { get; set; }
        public string titulo { get; set; }
        public ApiTiposRetorno retornoTipo { get; set; }
        // Newtonsoft gives a JSON bool/string/number as the CLR value and an array/object as JArray/JObject.
        public dynamic conteudo { get; set; }
    }
}
