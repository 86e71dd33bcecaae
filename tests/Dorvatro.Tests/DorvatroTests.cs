/*
 * These tests start the service once per test class through start.sh and post hand-built SOAP 1.1
 * envelopes to the asmx endpoint on port 8080. They read the text of the <method>Result element
 * from each reply. The invoice tests check for a number starting with FAC, or for NC on refusal.
 * For refusals they also read the cabinet XML file to see which document received the error. The
 * tests in WebMethodsTests share one running service and its data files, so writes persist between
 * them. FonctionsTests calls static helpers of Dorvatro directly, without the service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace Dorvatro.Tests
{
    // Demarre le service par start.sh, comme le README, et l'arrete a la fin
    public class Hote : IDisposable
    {
        /// <summary>
        /// This resolves to five directory levels above the test assembly. start.sh runs there, and
        /// Erreur reads the cabinet file relative to it, so moving the build output breaks both.
        /// </summary>
        public static readonly string Racine = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

        public Hote()
        {
            // xUnit builds this fixture once, before the first test of WebMethodsTests, and calls
            // Dispose after the last one.
            Script("");
        }

        public void Dispose()
        {
            Script("stop");
        }

        static void Script(string argument)
        {
            using (Process p = Process.Start(new ProcessStartInfo("bash", "start.sh " + argument) { WorkingDirectory = Racine, UseShellExecute = false }))
            {
                p.WaitForExit();
                // A nonzero exit makes the fixture throw. The tests of the class then fail before
                // any SOAP call is made.
                if (p.ExitCode != 0) throw new Exception("start.sh " + argument + " a echoue");
            }
        }
    }

    public class WebMethodsTests : IClassFixture<Hote>
    {
        /// <summary>
        /// The request root and the expected &lt;method&gt;Result element live in this namespace. A
        /// reply in another namespace leaves Single in Appel with nothing to find.
        /// </summary>
        static readonly XNamespace Tempuri = "http://tempuri.org/";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        // Appel SOAP 1.1 d'une web method, comme le workflow DocuWare ; parametres en paires nom, valeur
        static string Appel(string methode, params string[] parametres)
        {
            XElement appel = new XElement(Tempuri + methode);
            // Parameters are read in name/value pairs, so an odd count throws
            // IndexOutOfRangeException. For example, ("ModifBAP", "NumX3", n, "PazBap", "Bon à
            // payer") builds <ModifBAP><NumX3>n</NumX3><PazBap>Bon à payer</PazBap></ModifBAP>.
            for (int i = 0; i < parametres.Length; i += 2)
                appel.Add(new XElement(Tempuri + parametres[i], parametres[i + 1]));
            // UTF-8 matches the declared charset, so accented values such as "Bon à payer" reach
            // the service intact.
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                client.Headers["SOAPAction"] = "\"http://tempuri.org/" + methode + "\"";
                string reponse = client.UploadString("http://127.0.0.1:8080/Dorvatro.asmx", new XElement(Soap + "Envelope", new XElement(Soap + "Body", appel)).ToString());
                // Single throws if the reply holds no Result element, or holds more than one.
                return XDocument.Parse(reponse).Descendants(Tempuri + methode + "Result").Single().Value;
            }
        }

        /// <summary>
        /// All invoice data is fixed except DocID and the amount. "12,50", with a comma, is the
        /// value the tests expect X3 to refuse.
        /// </summary>
        static string Facture(string docID, string montantHT)
        {
            return Appel("CreationDeFacture", "Site", "FR01", "TypeFacture", "FAF", "DocID", docID, "CodeTiers", "F00012",
                "DateComptable", "14/12/2026", "DateFacture", "10/12/2026", "montantHT", montantHT, "TVA", "20.00", "Statut", "Attente");
        }

        static string FactureFraisGeneraux(string montantHT)
        {
            return Appel("CreationDeFactureFraisGeneraux", "Site", "FR01", "TypeFacture", "FFG", "DocID", "1003", "CodeTiers", "F00047",
                "DateFacture", "10/12/2026", "montantHT", montantHT, "montantTTC", "120.00", "Codecomptable", "606100");
        }

        /// <summary>
        /// This reads the ERREUR field straight from the file the service writes. It throws
        /// NullReferenceException if the document or the field is absent.
        /// </summary>
        static string Erreur(string docID)
        {
            XmlDocument armoire = new XmlDocument();
            armoire.Load(Path.Combine(Hote.Racine, "src/App_Data/docuware/7f28465a-08e1-4500-a082-5c4d51f28e86.xml"));
            return armoire.SelectSingleNode("//Document[@Id='" + docID + "']/Field[@Name='ERREUR']").InnerText;
        }

        [Fact]
        public void CreationDeFacture_rend_le_numero_donne_par_X3()
        {
            Assert.StartsWith("FAC", Facture("1001", "100.00"));
        }

        [Fact]
        public void CreationDeFacture_refusee_ecrit_l_erreur_X3_dans_le_document_DocID()
        {
            // A refusal returns NC and writes the X3 message only on document 1001. Document 1002
            // keeps its earlier text, which shows the write targets DocID.
            Assert.Equal("NC", Facture("1001", "12,50"));
            Assert.Equal("Champ TOTLINAMT1 : montant invalide", Erreur("1001"));
            Assert.Equal("Ancienne erreur", Erreur("1002"));
        }

        [Fact]
        public void CreationDeFactureFraisGeneraux_rend_le_numero_ou_NC()
        {
            Assert.StartsWith("FAC", FactureFraisGeneraux("100.00"));
            Assert.Equal("NC", FactureFraisGeneraux("12,50"));
        }

        [Fact]
        public void ModificationDeFacture_rend_le_message_X3()
        {
            // Each modification test creates its own invoice to get a real number, so it does not
            // depend on the order the tests run in.
            string numero = FactureFraisGeneraux("100.00");
            Assert.Equal("Facture " + numero + " modifiee : statut 4", Appel("ModificationDeFacture", "NumX3", numero, "Statut", "Bon à payer"));
            Assert.Equal("Facture FAC999999 inexistante", Appel("ModificationDeFacture", "NumX3", "FAC999999", "Statut", "Litige"));
        }

        [Fact]
        public void ModifBAP_rend_OK_ou_KO()
        {
            string numero = FactureFraisGeneraux("100.00");
            Assert.Equal("OK", Appel("ModifBAP", "NumX3", numero, "PazBap", "Bon à payer"));
            Assert.Equal("KO", Appel("ModifBAP", "NumX3", "FAC999999", "PazBap", "Bon à payer"));
        }
    }

    public class FonctionsTests
    {
        [Fact]
        public void AssociateXML_et_AssociateXML2_construisent_la_meme_demande_ondemand()
        {
            string[] signataire = { "123456", "Durand", "Marie", "Mme", "marie@example.org", "Dorvatro", "Lyon", "FR", "0600000000" };
            XmlDocument parDom = new XmlDocument(), parChaine = new XmlDocument();
            parDom.LoadXml(Dorvatro.AssociateXML(signataire[0], signataire[1], signataire[2], signataire[3], signataire[4], signataire[5], signataire[6], signataire[7], signataire[8]));
            parChaine.LoadXml(Dorvatro.AssociateXML2(signataire[0], signataire[1], signataire[2], signataire[3], signataire[4], signataire[5], signataire[6], signataire[7], signataire[8]));
            // Both strings are parsed before comparing. LoadXml drops insignificant whitespace by
            // default, so only structure, attributes and text must match.
            Assert.Equal(parDom.OuterXml, parChaine.OuterXml);
            Assert.Equal("Lyon", parDom.SelectSingleNode("/ondemand/user_city").InnerText);
            Assert.Equal("0600000000", parDom.SelectSingleNode("/ondemand/validate[@option='true']/validate_mode[@type='SMS']").InnerText);
        }

        [Fact]
        public void RemoveSpecialChar_remplace_les_lettres_accentuees()
        {
            // Capital É comes out as lowercase e, while N keeps its case. Letters lose their
            // accents, and spaces and the comma are kept.
            Assert.Equal("eleve a Noel, ca", Dorvatro.RemoveSpecialChar("Élève à Noël, ça"));
        }
    }
}
