namespace Desenvolvimento_Comunicacao.Base
{
    using System;
    /// <summary>
    /// Ocorrência de um retorno do eSocial.
    /// </summary>
    internal class Ocorrencia
    {
        /// <summary>Pega ou define o código da ocorrência.</summary>
        public Int32 codigo { get; set; }

        /// <summary>Pega ou define o tipo da ocorrência.</summary>
        public Int32 tipo { get; set; }

        /// <summary>Pega ou define a descrição da ocorrência.</summary>
        public String descricao { get; set; } = "";

        /// <summary>Pega ou define a localização do erro.</summary>
        public String localizacao { get; set; } = "";
    }

    /// <summary>
    /// Ocorrência de um retorno da Reinf.
    /// </summary>
    internal class OcorrenciaReinf
    {
        /// <summary>Pega ou define o código da ocorrência.</summary>
        public String codigo { get; set; } = "";

        /// <summary>Pega ou define o tipo da ocorrência.</summary>
        public Int32 tipo { get; set; }

        /// <summary>Pega ou define a descrição da ocorrência.</summary>
        public String descricao { get; set; } = "";

        /// <summary>Pega ou define a localização do erro.</summary>
        public String localizacao { get; set; } = "";
    }
}
