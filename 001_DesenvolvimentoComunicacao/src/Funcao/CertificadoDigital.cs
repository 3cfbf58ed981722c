/*
 * Finds a certificate in the current user's personal store in one of two ways: the user picks it
 * in a Windows Forms dialog, or it is matched exactly by subject. SelecionarCertificado stores its
 * choice in the public fields oCertificado and sSubject and returns a success flag.
 * BuscaConfiguracaoCertificado returns its match and leaves those fields untouched.
 */
namespace Desenvolvimento_Comunicacao.Funcao
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;
    /// <summary>
    /// Seleção e pesquisa dos certificados digitais do usuário atual.
    /// </summary>
    internal class CertificadoDigital
    {
        /// <summary>Certificado selecionado.</summary>
        public X509Certificate2 oCertificado;

        /// <summary>Subject do certificado selecionado.</summary>
        public String sSubject;

        /// <summary>Abre a janela com os certificados pessoais dentro da validade.</summary>
        /// <returns>True quando um certificado foi escolhido com OK</returns>
        public Boolean SelecionarCertificado()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // FindByTimeValid with DateTime.Now keeps only certificates valid at this moment.
            // Because validOnly is false, chain trust is not checked.
            X509Certificate2Collection validos = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            store.Close();

            using (Form janela = new Form { Text = "Certificados digitais", Width = 600, Height = 400, StartPosition = FormStartPosition.CenterScreen })
            {
                ListBox lista = new ListBox { Dock = DockStyle.Fill };
                // Items are added in the same order as validos, so a list index maps straight back
                // to a certificate.
                foreach (X509Certificate2 certificado in validos)
                {
                    lista.Items.Add(certificado.Subject + "  (validade " + certificado.NotAfter.ToShortDateString() + ")");
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                Button cancelar = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
                // lista fills whatever space the two bottom-docked buttons leave.
                janela.Controls.AddRange(new Control[] { lista, ok, cancelar });
                janela.AcceptButton = ok;
                janela.CancelButton = cancelar;
                // Cancel, closing the window, or OK with no selection (SelectedIndex -1) all
                // return false and leave oCertificado and sSubject unchanged.
                if (janela.ShowDialog() != DialogResult.OK || lista.SelectedIndex < 0)
                {
                    return false;
                }
                oCertificado = validos[lista.SelectedIndex];
                sSubject = oCertificado.Subject;
                return true;
            }
        }

        /// <summary>Pesquisa o certificado pelo subject nos certificados pessoais.</summary>
        /// <returns>O certificado; null quando nenhum possui o subject</returns>
        public X509Certificate2 BuscaConfiguracaoCertificado(String lxSubject)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // The match is an exact, case-sensitive comparison of the whole subject, so "CN=A,
                // O=B" does not match "CN=A". The first match in store order wins.
                foreach (X509Certificate2 certificado in store.Certificates)
                {
                    if (certificado.Subject == lxSubject)
                    {
                        return certificado;
                    }
                }
                return null;
            }
            finally
            {
                // This also runs when a match returns early, so the store is closed on both paths.
                store.Close();
            }
        }
    }
}
