namespace Desenvolvimento_Comunicacao
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    /// <summary>
    /// A Classe de configuração.
    /// </summary>
    internal class Configuracao
    {
        /// <summary>Tipo de projeto selecionado</summary>
        public enum Projeto
        {
            /// <summary>Projeto do eSocial</summary>
            [Description("1 eSocial")]
            eSocial = 1,
            /// <summary>Projeto da Reinf</summary>
            [Description("2 REINF")]
            REINF = 2
        }

        /// <summary>Pega ou define o FTP da empresa.</summary>
        public static String FTP { get; set; } = "";

        /// <summary>Pega ou define o FTP backup da empresa.</summary>
        public static String FTPBKP { get; set; } = "";

        /// <summary>Pega ou define o FTP ping da empresa.</summary>
        public static Int16 FTP_Ping { get; set; }

        /// <summary>Pega ou define o FTP usuário da empresa.</summary>
        public static String FTP_User { get; set; } = "";

        /// <summary>Pega ou define a porta do servidor FTP da empresa.</summary>
        public static Int32 FTP_Port { get; set; }

        /// <summary>Pega ou define o FTP senha da empresa.</summary>
        public static String FTP_Pass { get; set; } = "";

        /// <summary>Pega ou define se o FTP está ativo da empresa.</summary>
        public static Boolean FTP_Active { get; set; }

        /// <summary>Pega ou define o IP do Proxy.</summary>
        public static string Proxy_IP { get; set; } = "";

        /// <summary>Pega ou define a porta do Proxy.</summary>
        public static Int32 Proxy_Port { get; set; }

        /// <summary>Pega ou define a senha para acesso ao Proxy.</summary>
        public static string Proxy_Pass { get; set; } = "";

        /// <summary>Pega ou define o usuario para acesso ao Proxy.</summary>
        public static string Proxy_User { get; set; } = "";

        /// <summary>Método para gravar as configurações do sistema.</summary>
        /// <returns>Retorna lTrue se as configurações forem gravadas.</returns>
        public static Boolean Gravar(Boolean lMensagem)
        {
            // Returns true only when the whole file was written. Any failure is rethrown, so false
            // is never returned.
            Boolean lTrue = false;
            XmlTextWriter textWriter = null;
            try
            {
                // The file name is relative, so it resolves against the host process's current
                // working directory rather than this DLL's folder.
                textWriter = new XmlTextWriter(@"Desenvolvimento_Comunicacao.xml", System.Text.Encoding.UTF8);
                textWriter.WriteStartElement("Config");

                // The string properties start as "", so one absent from the loaded file is saved
                // empty. A failure shows the message box and is rethrown to the caller.
                textWriter.WriteElementString("FTP", FTP.Trim());
                textWriter.WriteElementString("FTPBKP", FTPBKP.Trim());                
                textWriter.WriteElementString("FTP_Ping", FTP_Ping.ToString());
                textWriter.WriteElementString("FTP_User", FTP_User.Trim());
                textWriter.WriteElementString("FTP_Pass", FTP_Pass.Trim());
                textWriter.WriteElementString("FTP_Active", FTP_Active.ToString());
                textWriter.WriteElementString("FTP_Port", FTP_Port.ToString());

                textWriter.WriteElementString("Proxy_IP", Proxy_IP.Trim());
                textWriter.WriteElementString("Proxy_Port", Proxy_Port.ToString());
                textWriter.WriteElementString("Proxy_Pass", Proxy_Pass.Trim());
                textWriter.WriteElementString("Proxy_User", Proxy_User.Trim());

                textWriter.WriteEndElement();
                textWriter.Close();
                lTrue = true;
            }
            catch (Exception) 
            {
                System.Windows.Forms.MessageBox.Show("Falha ao criar o arquivo Desenvolvimento_Comunicacao.xml.");
                throw;
            }
            finally
            {
                if (textWriter != null)
                {
                    textWriter.Close();
                }
            }

            return lTrue;
        }

        /// <summary>Método para carregar os dados do sistema.</summary>
        public static void Carrega()
        {
            if (File.Exists(@"Desenvolvimento_Comunicacao.xml"))
            {   
                XmlDocument doc = new XmlDocument();
                doc.Load(@"Desenvolvimento_Comunicacao.xml");
                
                foreach (XmlNode node in doc.GetElementsByTagName("Config"))
                {
                    XmlElement it = (XmlElement)node;

                    // An element absent from the file leaves the property at its current value
                    // instead of resetting it.
                    if (it.GetElementsByTagName("FTP").Count > 0)
                    {
                        FTP = it["FTP"].InnerText.Trim();
                    }

                    if (it.GetElementsByTagName("FTPBKP").Count > 0)
                    {
                        FTPBKP = it["FTPBKP"].InnerText.Trim();
                    }

                    if (it.GetElementsByTagName("FTP_Active").Count > 0)
                    {
                        // FTP_Active is written with Boolean.ToString as "True" or "False", which
                        // Convert.ToBoolean reads back case-insensitively.
                        FTP_Active = Convert.ToBoolean(it["FTP_Active"].InnerText);
                    }

                    if (it.GetElementsByTagName("FTP_Ping").Count > 0)
                    {
                        // For the numeric settings, a value outside the property's range throws
                        // OverflowException and non-numeric text throws FormatException. Either
                        // way the settings after it are left unread.
                        FTP_Ping = Convert.ToInt16(it["FTP_Ping"].InnerText);
                    }

                    if (it.GetElementsByTagName("FTP_Pass").Count > 0)
                    {
                        FTP_Pass = it["FTP_Pass"].InnerText.Trim();
                    }

                    if (it.GetElementsByTagName("FTP_User").Count > 0)
                    {
                        FTP_User = it["FTP_User"].InnerText.Trim();
                    }

                    if (it.GetElementsByTagName("FTP_Port").Count > 0)
                    {
                        FTP_Port = Convert.ToInt32(it["FTP_Port"].InnerText);
                    }

                    if (it.GetElementsByTagName("Proxy_IP").Count > 0)
                    {
                        Proxy_IP = it["Proxy_IP"].InnerText.Trim();
                    }

                    if (it.GetElementsByTagName("Proxy_Pass").Count > 0)
                    {
                        Proxy_Pass = it["Proxy_Pass"].InnerText.Trim();
                    }

                    if (it.GetElementsByTagName("Proxy_Port").Count > 0)
                    {
                        Proxy_Port = Convert.ToInt32(it["Proxy_Port"].InnerText);
                    }

                    if (it.GetElementsByTagName("Proxy_User").Count > 0)
                    {
                        Proxy_User = it["Proxy_User"].InnerText.Trim();
                    }
                }
            }
            else
            {
                // With no file, every setting gets an empty or zero default. Gravar then writes
                // them so the next load reads the file.
                FTP = "";
                FTPBKP = "";                
                FTP_Active = false;
                FTP_Ping = 0;
                FTP_Pass = "";
                FTP_User = "";
                FTP_Port = 0;

                Proxy_IP = "";
                Proxy_Pass = "";
                Proxy_Port = 0;
                Proxy_User = "";

                Gravar(false);
            }
        }
    }
}
