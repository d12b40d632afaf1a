/*
 * Runs the tool's whole lifetime from the startup event. It asks the user to confirm, then shows a
 * progress window on a separate thread while DiagnosticManager gathers the files on the startup
 * thread. It then reports success or failure and shuts the application down. Every dialog text
 * comes from one of five lookup methods that choose a translation from the lowercased culture
 * name: the first two letters pick the language, and for Spanish and Portuguese the full name
 * picks a regional variant. The same diagnosticManager instance does the collection and later
 * supplies the support directory path.
 */
using EVVOTIA.V5.DiagnosticTool.UI.Helpers;
using log4net;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace EVVOTIA.V5.DiagnosticTool.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The logging service</summary>
        protected static readonly ILog Log = LogManager.GetLogger
           (MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Handle to Diagnostic Engine.</summary>
        private DiagnosticManager diagnosticManager = new DiagnosticManager();

        /// <summary>
        /// Main method to start the app.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Reads the log4net section of the exe's .config, which writes V5DiagnosticTool.log.
            log4net.Config.XmlConfigurator.Configure();

            // Lowercased once here and passed to every text lookup, so their exact comparisons
            // such as "es-mx" match whatever casing the OS reports; for example "pt-BR" becomes
            // "pt-br", whose first two letters pick the Portuguese case and whose full name then
            // picks the Brazilian text.
            string cultureName = CultureInfo.CurrentCulture.Name.ToLower();

            // Initialize the finish message result variable
            string logDirectory;

            // Covers confirmation, progress display and collection; any exception from them is
            // logged and turned into the failed dialog, and the finally block shuts the app down
            // on every path: declining, the early return and success.
            try
            {
                // MessageBox.Show is modal, so nothing else runs until the user answers; any
                // answer but Yes skips straight to the finally block and the app exits without
                // collecting anything.
                if (MessageBox.Show(this.GetConfirmationText(cultureName), this.GetCaption(cultureName),
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The progress window lives on its own thread with its own dispatcher, because
                    // the collection call below blocks this thread and would freeze any window
                    // this thread owned.
                    ProgressViewHandler progrssViewHandler = new ProgressViewHandler();
                    progrssViewHandler.Show(this.GetCaption(cultureName), this.GetPleaseWaitText(cultureName));
                    // Blocks the startup thread for five seconds before collection begins; the
                    // progress window keeps running meanwhile because the separate thread owns it.
                    Thread.Sleep(5000);

                    // Runs synchronously on the startup thread and returns the name shown to the
                    // user below; the progress window is closed only if this returns rather than
                    // throws.
                    logDirectory = this.diagnosticManager.ProcessDiagnosticFiles();
                    // Close first waits until the other thread has created and shown the window,
                    // so it also works when collection returns before the window appeared.
                    progrssViewHandler.Close();

                    // An empty name means the collection failed; the reason is in the log.
                    if (string.IsNullOrEmpty(logDirectory))
                    {
                        MessageBox.Show(this.GetFailedText(cultureName), this.GetCaption(cultureName),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        // Returning from inside the try still runs the finally block, so the app
                        // shuts down after the failure dialog is dismissed.
                        return;
                    }

                    // Every variant of the finished text contains one {0} placeholder, which
                    // string.Format fills with the returned name so the user knows which file to
                    // attach.
                    MessageBox.Show(string.Format(this.GetFinishedText(cultureName), logDirectory), this.GetCaption(cultureName),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    // Runs only after the modal dialog is dismissed, matching the dialog's
                    // instruction to click OK to open the directory; the path comes from the same
                    // DiagnosticManager that did the collection.
                    Process.Start(diagnosticManager.V5SupportDir);
                }
            }
            catch (Exception ex)
            {
                // Log the exception
                Log.Error("Exception ", ex);
                // Shows the same failed text as the empty-result case, so both kinds of failure
                // give the user one message pointing to the log.
                MessageBox.Show(this.GetFailedText(cultureName), this.GetCaption(cultureName),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after every path through the try and catch, so the application ends after
                // the last dialog whether the user declined, collection failed or it succeeded.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Get translated caption.
        /// </summary>
        /// <param name="language">the OS language en-us lowercase</param>
        /// <returns>the language specific text</returns>
        private string GetCaption(string language)
        {
            // Only the first two letters choose the case; for example "en-us" gives "en", which
            // has no case and falls to the English default, while "zh-cn" and "zh-tw" both give
            // "zh" and share one text.
            switch (language.Substring(0, 2))
            {
                case "de":
                    return "EVVOTIA V5 Diagnose";
                case "el":
                    return "Διαγνωστικό Εργαλείο EVVOTIA V5";
                case "es":
                    // Within Spanish only the exact name "es-mx" selects the Mexican wording;
                    // "es-es", "es-ar" and every other Spanish culture get the other text.
                    if (language == "es-mx")
                        return "Herramienta de Diagnostico de EVVOTIA V5";
                    else
                        return "Herramienta de Diagnóstico de EVVOTIA V5";
                case "fr":
                    return "Outil de Diagnostic EVVOTIA V5";
                case "it":
                    return "Strumento di diagnostica EVVOTIA V5";
                case "ja":
                    return "EVVOTIA V5 システム診断ツール";
                case "ko":
                    return "EVVOTIA V5  진단 도구";
                case "nl":
                    return "EVVOTIA V5 Diagnose Tool";
                case "pt":
                    // Likewise only "pt-br" gets the Brazilian wording; "pt-pt" and any other
                    // Portuguese culture get the European text.
                    if (language == "pt-br")
                        return "Ferramenta de diagnóstico do EVVOTIA V5";
                    else
                        return "Ferramenta de diagnóstico EVVOTIA V5";
                case "zh":
                    return "EVVOTIA V5诊断工具";
                // Any language without a case above, English included, gets the English caption.
                default:
                    return "EVVOTIA V5 Suite Diagnostic Tool";
            }
        }

        /// <summary>
        /// Get translated confirmation text
        /// </summary>
        /// <param name="language">the OS language en-us lowercase</param>
        /// <returns>the language specific text</returns>
        private string GetConfirmationText(string language)
        {
            // Text of the Yes/No confirmation dialog, whose Yes answer alone starts collection;
            // languages are routed exactly as in GetCaption.
            switch (language.Substring(0, 2))
            {
                case "de":
                    return "Der Prozess kann einige Minuten dauern. Möchten Sie fortfahren?";
                case "el":
                    return "Η διαδικασία αυτή θα χρειαστεί αρκετά λεπτά. Θέλετε να συνεχίσετε;";
                case "es":
                    if (language == "es-mx")
                        return "Este proceso puede tomar varios minutos, Desea continuar?";
                    else
                        return "Este proceso puede tomar varios minutos. ¿Desea continuar?";
                case "fr":
                    return "Ce processus peut prendre plusieurs minutes. Voulez-vous poursuivre?";
                case "it":
                    return "Questo processo potrebbe richiedere diversi minuti. Vuoi procedere?";
                case "ja":
                    return "この処理には数分かかる場合があります。 続行しますか？";
                case "ko":
                    return "이 프로세스는 몇분 걸릴 수 있습니다. 진행하시겠습니까?";
                case "nl":
                    return "Dit proces kan enkele minuten duren. Wilt u doorgaan?";
                case "pt":
                    if (language == "pt-br")
                        return "Este processo pode demorar alguns minutos. Deseja continuar?";
                    else
                        return "Este processo pode demorar alguns minutos. Pretende continuar?";
                case "zh":
                    return "此过程会花费几分钟时间。您要继续吗？";
                default:
                    return "This process may take several minutes. Do you want to proceed?";
            }
        }

        /// <summary>
        /// Get translated please wait text
        /// </summary>
        /// <param name="language">the OS language en-us lowercase</param>
        /// <returns>the language specific text</returns>
        private string GetPleaseWaitText(string language)
        {
            // Becomes the progress window's message, while the caption becomes its title.
            switch (language.Substring(0, 2))
            {
                case "de":
                    return "Bitte warten. Die erforderlichen Informationen werden zusammengestellt.";
                case "el":
                    return "Παρακαλούμε περιμένετε. Συλλέγουμε πληροφορίες...";
                case "es":
                    if (language == "es-mx")
                        return "Por favor espere... Recolectando información...";
                    else
                        return "Por favor Espere. Recopilando información....";
                case "fr":
                    return "Merci de patienter. Collecte d'informations en cours…";
                case "it":
                    return "Attendere prego. Raccolta di informazioni ...";
                case "ja":
                    return "情報を集めています。もう少しお待ちください…";
                case "ko":
                    return "기다려주십시오. 정보를 수집하고 있습니다...";
                case "nl":
                    return "Een moment AUB. Benodigde informatie wordt verzameld.";
                case "pt":
                    if (language == "pt-br")
                        return "Por favor aguarde. Estamos coletando as informações...";
                    else
                        return "Por favor, aguarde. Estamos a recolher informação";
                case "zh":
                    return "请稍等。正在收集信息...";
                default:
                    return "Please wait. Collecting information...";
            }
        }

        /// <summary>
        /// Get translated failed text.
        /// </summary>
        /// <param name="language">the OS language en-us lowercase</param>
        /// <returns>the language specific text</returns>
        private string GetFailedText(string language)
        {
            // Used on both failure paths in Application_Startup, the empty result and a caught
            // exception; each variant points the user to V5DiagnosticTool.log for the reason.
            switch (language.Substring(0, 2))
            {
                case "de":
                    return "Das V5 Diagnostik Tool konnte nicht alle notwendigen Daten finden. Bitte öffnen Sie das V5DiagnosticTool.log für weitere Informationen.";
                case "el":
                    return "To Διαγνωστικό Εργαλείο του EVVOTIA V5 απέτυχε να συλλέξει όλα τα Διαγνωστικά αρχεία. Παρακαλούμε δείτε το αρχείο V5DiagnosticTool.log για περισσότερες πληροφορίες.";
                case "es":
                    if (language == "es-mx")
                        return "El Diagnostico de V5 falló al intentar recolectar los archivos de diagnostico completos. Por favor vea el archivo V5DiagnosticTool.log para más información.";
                    else
                        return "La herramienta de diagnóstico de V5 no ha podido generar todos los logs. Por favor revise el fichero V5DiagnosticTool.log para más información.";
                case "fr":
                    return "L'outil de Diagnostic EVVOTIA V5 n'a pas réussi à collecter l'intégralité des fichiers. Veuillez consulter le fichier V5DiagnosticTool.log pour plus d'informations.";
                case "it":
                    return "Il V5 Diagnostic Tool non è riuscito a raccogliere i dati di diagnostica. Vedere il file  V5DiagnosticTool.log per maggiori informazioni.";
                case "ja":
                    return "V5 システム診断ツールは診断ファイルの収集を正常に完了できませんでした。詳細は V5DiagnosticTool.log をご覧ください。";
                case "ko":
                    return "V5 진단도구가 필요한 파일을 모두 수집하지 못했습니다. 자세한 내용은 V5DiagnosticTool.log 파일을 참조해주십시오.";
                case "nl":
                    return "De V5 Diagnostic Tool kon niet alle support bestanden verzamelen. Zie het V5DiagnosticTool.log bestand voor meer informatie.";
                case "pt":
                    if (language == "pt-br")
                        return "A ferramenta de diagnóstico do EVVOTIA V5 falhou completamente na coleta dos arquivos de diagnóstico. Consulte o arquivo V5DiagnosticTool.log para obter mais informações.";
                    else
                        return "A ferramenta de diagnóstico V5 falhou a recolha dos arquivos de diagnóstico completamente. Consulte o arquivo V5DiagnosticTool.log para obter mais informações.";
                case "zh":
                    return "V5诊断工具无法获取完整的诊断文件。更多信息请参见V5DiagnosticTool.log文件。";
                default:
                    return "The V5 Diagnostic tool failed to collect the Diagnostic files completely. Please see the V5DiagnosticTool.log file for more information.";
            }
        }


        /// <summary>
        /// Get translated finished text.
        /// </summary>
        /// <param name="language">the OS language en-us lowercase</param>
        /// <returns>the language specific text</returns>
        private string GetFinishedText(string language)
        {
            // The result is used as a format string, so a literal brace added to any translation
            // would have to be doubled; the \n puts the opening word on its own line above the
            // instructions.
            switch (language.Substring(0, 2))
            {
                case "de":
                    return "Fertig.\nBitte auf OK klicken um den Ordner „Support Files“ zu öffnen in dem sich die Datei {0} befindet. Diese bitte Ihrem Ticket im „Self-Service-Portal“ hinzufügen oder per Mail an Ihren lokalen Service Kontakt schicken. Vilen Dank";
                case "el":
                    return "Ολοκληρώθηκε\nΠατήστε ΟΚ για να ανοίξετε το βοηθητικό αρχείο και να επισυνάψετε το {0} στο ticket σας μπαίνοντας στο EVVOTIA Self-Service portal ή μέσω e-mail στον αντιρπόσωπο εξυπηρέτησης Πελατών. Ευχαριστούμε.";
                case "es":
                    if (language == "es-mx")
                        return "Finalizado.\nPresione OK para mostrar el directorio de soporte y adjunte el archivo {0} a su Caso entrando en el sitio EVVOTIA Self-Service o envíelo por correo a su representante de Soporte a Clientes. Gracias";
                    else
                        return "Completado.\nPulse OK para acceder al directorio donde se han generado los logs. Adjunte el {0} a la incidencia desde el portal de soporte de EVVOTIA o bien envíe el fichero adjunto por email a su equipo de soporte EVVOTIA. Gracias";
                case "fr":
                    return "Terminé.\nCliquez sur OK pour ouvrir le dossier V5 Support et attachez {0} à votre ticket à partir du portail EVVOTIA Self-Service ou par e - mail à votre représentant EVVOTIA Support. Merci.";
                case "it":
                    return "Completato.\nPremere OK per aprire la directory di supporto dove troverete il {0} da allegare al ticket visitando il portale EVVOTIA Self-Service o tramite e - mail al supporto locale EVVOTIA. Grazie.";
                case "ja":
                    return "処理が完了しました。\nOK をクリックしてサポートディレクトリを開き、{0} をJATOセルフサービスポータルからご送付ください。またはJATOカスタマーサポート宛てにEメールでご送付ください。";
                case "ko":
                    return "완료되었습니다.\n확인을 클릭하여 서포트 디렉토리를 열고 EVVOTIA 셀프 서비스에 접속하여 사용자의 케이스에 {0} 을 첨부하거나 귀하의 고객지원 담당자에게 메일을 보냅니다.감사합니다.";
                case "nl":
                    return "Voltooid.\nKlik op OK om de support folder te openen. Voeg het bestand met de bestandsnaam {0} als bijlage toe aan uw melding. Dit kan via het Self-Service portal of door het bestand te mailen naar uw Support contactpersoon.";
                case "pt":
                    if (language == "pt-br")
                        return "Concluído.\nPressione OK para acessar a pasta onde os logs foram gerados. Anexe o arquivo {0} ao incidente no portal de suporte da EVVOTIA ou envie por email ao seu representante local de Serviços de Suporte ao Cliente. Obrigado.";
                    else
                        return "Terminado.\nClicar OK para abrir o directório de suporte e anexar {0} ao seu Caso no portal EVVOTIA Self-Service ou enviar através de email para o seu representante local de Serviços de Apoio ao Cliente. Obrigado.";
                case "zh":
                    return "完成。\n点击确认打开支持文件所在路径找到{0}文件，并打开JATO自助服务网站，将其作为附件粘贴到您相关问题的事件中，亦或通过电子邮件发送给您的客服代表。谢谢合作。";
                default:
                    return "Finished.\nClick OK to open the support directory and attach {0} to your Case by visiting the EVVOTIA Self-Service portal or via e-mail to your Customer Services representative. Thank you.";
            }
        }
    }
}
