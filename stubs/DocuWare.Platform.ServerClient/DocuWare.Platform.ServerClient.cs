// Doublure (stand-in) du client .NET Platform de DocuWare et du serveur DocuWare derriere lui,
// reduite aux membres qu'appelle Dorvatro.cs. Aucun serveur n'est appele : l'organisation est le dossier
// que nomme le parametre DocuWareDataFolder, chaque armoire un fichier XML de ce dossier :
// <FileCabinet Id="guid"><Document Id="1"><Field Name="CODE_FOURNISSEUR">F001</Field>...</Document></FileCabinet>
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;

namespace DocuWare.Platform.ServerClient
{
    public class ServiceConnection
    {
        public List<Organization> Organizations { get; private set; }

        // L'authentification n'est pas refaite : l'URL et les identifiants sont pris tels quels
        public static ServiceConnection Create(Uri serviceUri, string userName, string password)
        {
            // Unlike the real client, which makes HTTP calls to the server, this stub resolves the
            // folder relative to the application base directory and makes no network call.
            string dossier = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DocuWareDataFolder"]);
            return new ServiceConnection { Organizations = new List<Organization> { new Organization(dossier) } };
        }
    }

    public class Organization
    {
        private readonly string dossier;

        public Organization(string dossier)
        {
            this.dossier = dossier;
        }

        public FileCabinets GetFileCabinetsFromFilecabinetsRelation()
        {
            return new FileCabinets { FileCabinet = Directory.GetFiles(dossier, "*.xml").OrderBy(f => f).Select(f => new FileCabinet(f)).ToList() };
        }
    }

    public class FileCabinets
    {
        public List<FileCabinet> FileCabinet { get; set; }
    }

    public class FileCabinet
    {
        private readonly string fichier;

        public FileCabinet(string fichier)
        {
            this.fichier = fichier;
            XmlDocument xml = new XmlDocument();
            xml.Load(fichier);
            Id = xml.DocumentElement.GetAttribute("Id");
        }

        public string Id { get; private set; }

        // Une seule boite de recherche par armoire
        public DialogInfos GetDialogInfosFromSearchesRelation()
        {
            return new DialogInfos { Dialog = new List<Dialog> { new Dialog(fichier) } };
        }
    }

    public class DialogInfos
    {
        public List<Dialog> Dialog { get; set; }
    }

    public class Dialog
    {
        private readonly string fichier;

        public Dialog(string fichier)
        {
            this.fichier = fichier;
        }

        public Dialog GetDialogFromSelfRelation()
        {
            // The stub returns the same object without a server round trip, where the real client
            // fetches the full dialog from the server.
            return this;
        }

        public Dialog Query
        {
            get { return this; }
        }

        // Documents dont chaque champ de condition vaut la valeur donnee (And), au plus Count ; le champ systeme DWDOCID est l'Id
        public DocumentsQueryResult PostToDialogExpressionRelationForDocumentsQueryResult(DialogExpression expression)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(fichier);
            // Operation is ignored here: conditions are always combined with And and compared by
            // exact string equality. The real DocuWare search also honours Or.
            IEnumerable<Document> docs = xml.DocumentElement.SelectNodes("Document").Cast<XmlElement>()
                .Where(d => expression.Condition.All(c => (c.DBName == "DWDOCID" ? d.GetAttribute("Id") : Document.Champ(d, c.DBName)?.InnerText) == c.Value))
                .Select(d => new Document(int.Parse(d.GetAttribute("Id")), fichier));
            return new DocumentsQueryResult { Items = docs.Take(expression.Count).ToList() };
        }
    }

    public enum DialogExpressionOperation
    {
        And
    }

    public class DialogExpression
    {
        public DialogExpressionOperation Operation { get; set; }
        public List<DialogExpressionCondition> Condition { get; set; }
        public int Count { get; set; }
    }

    public class DialogExpressionCondition
    {
        public string DBName { get; set; }
        public string Value { get; set; }

        public static DialogExpressionCondition Create(string fieldName, string value)
        {
            return new DialogExpressionCondition { DBName = fieldName, Value = value };
        }
    }

    public class DocumentsQueryResult
    {
        public List<Document> Items { get; set; }
    }

    public class Document
    {
        private readonly string fichier;

        public Document(int id, string fichier)
        {
            Id = id;
            this.fichier = fichier;
        }

        public int Id { get; private set; }

        internal static XmlElement Champ(XmlElement document, string nom)
        {
            return (XmlElement)document.SelectSingleNode("Field[@Name='" + nom + "']");
        }

        // Ecrit les champs sur le document enregistre et rend tous ses champs
        public DocumentIndexFields PutToFieldsRelationForDocumentIndexFields(DocumentIndexFields fields)
        {
            XmlDocument xml = new XmlDocument { PreserveWhitespace = true };
            xml.Load(fichier);
            XmlElement stocke = (XmlElement)xml.DocumentElement.SelectSingleNode("Document[@Id='" + Id + "']");
            foreach (DocumentIndexField f in fields.Field)
            {
                XmlElement champ = Champ(stocke, f.FieldName);
                if (champ == null)
                {
                    champ = xml.CreateElement("Field");
                    champ.SetAttribute("Name", f.FieldName);
                    stocke.AppendChild(champ);
                }
                champ.InnerText = f.Item;
            }
            xml.Save(fichier);
            return new DocumentIndexFields { Field = stocke.SelectNodes("Field").Cast<XmlElement>().Select(c => DocumentIndexField.Create(c.GetAttribute("Name"), c.InnerText)).ToList() };
        }
    }

    public class DocumentIndexFields
    {
        public List<DocumentIndexField> Field { get; set; }
    }

    public class DocumentIndexField
    {
        public string FieldName { get; set; }
        public string Item { get; set; }

        public static DocumentIndexField Create(string fieldName, string value)
        {
            return new DocumentIndexField { FieldName = fieldName, Item = value };
        }
    }
}
