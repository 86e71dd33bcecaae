<%@ WebService Language="C#" Class="CAdxWebServiceXmlCC" %>
// Doublure (stand-in) de Sage X3 : le Web Service CAdxWebServiceXmlCC (SOAP 1.1 rpc/encoded,
// http://www.adonix.com/WSS), reduit a save, modify et run. Les factures sont gardees en memoire
// pour la vie du serveur ; la connexion X3 n'est pas refaite (le mot de passe n'est pas verifie).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

[WebService(Namespace = "http://www.adonix.com/WSS")]
[SoapRpcService(RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
public class CAdxWebServiceXmlCC : WebService
{
    class Facture
    {
        public string Objet, Numero, Paz;
        public Dictionary<string, string> Champs;
    }

    static readonly Dictionary<string, Facture> factures = new Dictionary<string, Facture>();
    static int compteur;
    // Par objet : montants controles et place du numero dans le premier GRP de la reponse
    static readonly Dictionary<string, string[]> montants = new Dictionary<string, string[]> { { "ZPIH", new[] { "TOTLINAMT1", "TOTTAXAMT1" } }, { "ZBIS", new[] { "AMTNOT", "AMTATI" } } };
    static readonly Dictionary<string, int> placeNumero = new Dictionary<string, int> { { "ZPIH", 4 }, { "ZBIS", 6 } };

    [WebMethod]
    [return: SoapElement("saveReturn")]
    public CAdxResultXml save(CAdxCallContext callContext, string publicName, string objectXml)
    {
        Authentification();
        if (!montants.ContainsKey(publicName)) return Refus("Objet " + publicName + " inconnu");
        Dictionary<string, string> champs = Champs(objectXml);
        foreach (string nom in new[] { "FCY", "BPR" })
            if (string.IsNullOrEmpty(Valeur(champs, nom))) return Refus("Champ " + nom + " obligatoire");
        DateTime date;
        if (!DateTime.TryParseExact(Valeur(champs, "BPRDAT"), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            return Refus("Champ BPRDAT : date invalide");
        foreach (string nom in montants[publicName])
            if (!Regex.IsMatch(Valeur(champs, nom) ?? "", @"^-?\d+(\.\d+)?$")) return Refus("Champ " + nom + " : montant invalide");

        Facture f;
        lock (factures)
        {
            f = new Facture { Objet = publicName, Numero = "FAC" + (++compteur).ToString("D6"), Paz = Valeur(champs, "PAZ") ?? "0", Champs = champs };
            factures[f.Numero] = f;
        }
        XmlDocument reponse = new XmlDocument();
        XmlElement grp = (XmlElement)reponse.AppendChild(reponse.CreateElement("RESULT")).AppendChild(reponse.CreateElement("GRP"));
        grp.SetAttribute("ID", publicName + "_1");
        foreach (KeyValuePair<string, string> champ in champs)
        {
            if (grp.ChildNodes.Count == placeNumero[publicName]) Champ(grp, "NUM", f.Numero);
            Champ(grp, champ.Key, champ.Value);
        }
        return new CAdxResultXml { status = 1, resultXml = reponse.OuterXml, messages = new CAdxMessage[0] };
    }

    [WebMethod]
    [return: SoapElement("modifyReturn")]
    public CAdxResultXml modify(CAdxCallContext callContext, string publicName, CAdxParamKeyValue[] objectKeys, string objectXml)
    {
        Authentification();
        string paz = Valeur(Champs(objectXml), "PAZ");
        if (!Regex.IsMatch(paz ?? "", "^[1-4]$")) return Refus("Champ PAZ : statut invalide");
        return Statut(objectKeys[0].value, paz);
    }

    [WebMethod]
    [return: SoapElement("runReturn")]
    public CAdxResultXml run(CAdxCallContext callContext, string publicName, string inputXml)
    {
        Authentification();
        if (publicName != "MAJBAP") return Refus("Sous-programme " + publicName + " inconnu");
        Dictionary<string, string> champs = Champs(inputXml);
        return Statut(Valeur(champs, "ZNUM"), Valeur(champs, "ZPAZ"));
    }

    CAdxResultXml Statut(string numero, string paz)
    {
        Facture f;
        lock (factures)
        {
            if (numero == null || !factures.TryGetValue(numero, out f)) return Refus("Facture " + numero + " inexistante");
            f.Paz = paz;
        }
        return new CAdxResultXml { status = 1, messages = new[] { new CAdxMessage { message = "Facture " + numero + " modifiee : statut " + paz } } };
    }

    // Sans en-tete Authorization, X3 repond 401
    void Authentification()
    {
        if (Context.Request.Headers["Authorization"] != null) return;
        Context.Response.StatusCode = 401;
        Context.Response.SuppressFormsAuthenticationRedirect = true;
        Context.Response.End();
    }

    static CAdxResultXml Refus(string message)
    {
        return new CAdxResultXml { status = 0, messages = new[] { new CAdxMessage { message = message } } };
    }

    // FLD de premier niveau du PARAM
    static Dictionary<string, string> Champs(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        Dictionary<string, string> champs = new Dictionary<string, string>();
        foreach (XmlElement fld in doc.DocumentElement.SelectNodes("FLD"))
            champs[fld.GetAttribute("NAME")] = fld.InnerText;
        return champs;
    }

    static string Valeur(Dictionary<string, string> champs, string nom)
    {
        string valeur;
        return champs.TryGetValue(nom, out valeur) ? valeur : null;
    }

    static void Champ(XmlElement grp, string nom, string valeur)
    {
        XmlElement fld = (XmlElement)grp.AppendChild(grp.OwnerDocument.CreateElement("FLD"));
        fld.SetAttribute("NAME", nom);
        fld.InnerText = valeur;
    }
}

[SoapType(Namespace = "http://www.adonix.com/WSS")]
public class CAdxCallContext
{
    public string codeLang;
    public string poolAlias;
    public string requestConfig;
}

[SoapType(Namespace = "http://www.adonix.com/WSS")]
public class CAdxParamKeyValue
{
    public string key;
    public string value;
}

[SoapType(Namespace = "http://www.adonix.com/WSS")]
public class CAdxMessage
{
    public string message;
}

[SoapType(Namespace = "http://www.adonix.com/WSS")]
public class CAdxResultXml
{
    public CAdxMessage[] messages;
    public string resultXml;
    public int status;
}
