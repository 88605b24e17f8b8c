using System.Collections.Generic;

namespace TelvoZo
{
    /// <summary>
    /// Problem labels offered in the support form. SupportViewModel pairs them by this exact text.
    /// </summary>
    public class SupportModel
    {
        public List<string> Problems { get; } = new List<string>
        {
            "Телепрограмма не совпадает с трансляцией",
            "Телепрограмма отсутствует",
            "Зависает трансляция канала",
            "Черный экран"
        };
    }
}
