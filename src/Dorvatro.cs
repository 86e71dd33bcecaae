/*
 * Sends supplier invoices and payment-status changes to X3 through its CAdx SOAP client, and
 * includes a few XML and string helpers. Each web method builds its own call context and
 * authenticated client, then assembles a PARAM XmlDocument from FLD, TAB/LIN, GRP and LST
 * elements. It serializes that document with OuterXml and passes it to save, modify or run. The
 * creation methods read the new X3 number out of resultXml by child position and return "NC" on
 * failure; one of them then writes the X3 error text into an ERREUR index field of the matching
 * DocuWare document. No state is shared between calls, since every request creates fresh objects.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Services;
using Dorvatro.srvx3rec;
using System.Xml;
using System.Text.RegularExpressions;

namespace Dorvatro
{
    /// <summary>
    /// Description résumée de Dorvatro
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Dorvatro : System.Web.Services.WebService
    {
        /// <summary>
        /// Creates a purchase invoice in X3 object ZPIH from header values, one fixed invoice line,
        /// an eco-contribution line and three comments. Returns the new X3 number, or "NC" after
        /// recording the X3 error in DocuWare.
        /// </summary>
        [WebMethod]
        public string CreationDeFacture(
            string Site, 
            string TypeFacture, 
            string DocID, 
            string CodeTiers, 
            string DateComptable, 
            string DateFacture, 
            string montantHT, 
            string TVA, 
            string Statut, 
            string ACCCOD, 
            string AX1, 
            string AX2, 
            string AX3, 
            string AX4, 
            string numlitige, 
            string FacFournisseur, 
            string ecoContrib, 
            string RegTax,
            string Comm1,
            string Comm2,
            string Comm3)
        {
            // Inside Dorvatro this name resolves to the nested SomeResultObject, which has numX3;
            // the namespace-level class of the same name does not.
            SomeResultObject r = new SomeResultObject();

            //****Connexion et Appel du Web Service X3 via le WSDL******
            CAdxCallContext xmlcc = new CAdxCallContext();
            // Every call sets language, pool alias and request configuration on a new context; the
            // request configuration string switches trace options on.
            xmlcc.codeLang = "FRA";
            xmlcc.poolAlias = "CFGVTEST"; //**************************************************Attention Base TEST ou PROD*******************************************
            xmlcc.requestConfig = "adxwss.trace.on=on&adonix.trace.on=on;";

            // BasicAuth must be true for these Credentials to become a Basic Authorization header
            // in GetWebRequest; otherwise a Bearer header built from AccessToken is sent instead.
            CAdxWebServiceXmlCCServiceBasic ws = new CAdxWebServiceXmlCCServiceBasic();
            ws.BasicAuth = true;
            ws.Credentials = new NetworkCredential("<X3_USER>", "<X3_PASSWORD>");

            CAdxResultXml result;
            //****Structure du message XML avec tag X3 PARAM******
            XmlDocument my_doc;
            XmlElement my_root;
            my_doc = new XmlDocument();
            // PARAM is the single root; every FLD, TAB and GRP below is appended to it in the
            // order the code runs.
            my_root = my_doc.CreateElement("PARAM");
            my_doc.AppendChild(my_root);
            //****Variables de la date******
            string[] Daty = null;
            string AnnMoiJour = null;
            // Dates arrive as day/month/year and are rearranged to year, month, day with no
            // separators, so DD/MM/YYYY becomes YYYYMMDD. Parts are not padded: "5/3/YYYY" gives
            // "YYYY35". A null or empty value, or fewer than three parts, leaves AnnMoiJour null,
            // and parts past the third are ignored.
            if (DateComptable != null && DateComptable.Length > 0)
            {
                Daty = DateComptable.Split('/');
                if (Daty.Length > 2)
                {
                    AnnMoiJour = Daty[2] + Daty[1] + Daty[0];
                }
            }
            //****Variables de la date******
            string[] DatyFac = (DateFacture ?? "").Split('/');
            // Same conversion for the invoice date; the ?? turns a null DateFacture into an empty
            // string, which splits into one part and so yields null.
            string AnnMoiJourFac = DatyFac.Length > 2 ? DatyFac[2] + DatyFac[1] + DatyFac[0] : null;
            //***Array du tag X3 PARAM
            string[] X3tagsParam = { "FCY", "PIVTYP", "ACCDAT", "BPRDAT", "BPR", "ZDWID","TOTLINAMT1", "TOTTAXAMT1", "Z_NUMLIT", "BPRVCR", "VAC" };
            // The two arrays are paired by index, so a tag added to one must be added at the same
            // position in the other.
            string[] X3datasParam = { Site, TypeFacture, AnnMoiJour, AnnMoiJourFac, CodeTiers, DocID, montantHT, TVA, numlitige, FacFournisseur, RegTax };

            XmlElement elem;
            // Each pair becomes one FLD element with a NAME attribute and the value as text,
            // directly under PARAM.
            for (int i = 0; i < X3tagsParam.Length; i++)
            {
                elem = my_doc.CreateElement("FLD");
                elem.SetAttribute("NAME", X3tagsParam[i]);
                elem.InnerText = X3datasParam[i];
                my_root.AppendChild(elem);
            }

            //***Tag X3 TAB********
            //Tag principal
            XmlElement Rootxmltab;
            XmlElement Rootxmldata;
            XmlElement TYPORI;
            XmlElement Libelle;
            XmlElement UOM;
            XmlElement LINACC1;
            XmlElement VAT1;
            XmlElement NETPRI;
            // Table PIH3_2 carries one invoice line whose origin type, label, unit, account and
            // tax code are constants; NETPRI is sent with no text.
            Rootxmltab = my_doc.CreateElement("TAB");
            Rootxmltab.SetAttribute("ID", "PIH3_2");
            Rootxmltab.SetAttribute("SIZE", "1");
            my_root.AppendChild(Rootxmltab);

            //tags secondaires
            Rootxmldata = my_doc.CreateElement("LIN");
            Rootxmldata.SetAttribute("NUM", "1");
            Rootxmltab.AppendChild(Rootxmldata);
            TYPORI = my_doc.CreateElement("FLD");
            TYPORI.SetAttribute("NAME", "TYPORI");
            TYPORI.SetAttribute("TYP", "Integer");
            TYPORI.InnerText = "5";
            Rootxmldata.AppendChild(TYPORI);
            Libelle = my_doc.CreateElement("FLD");
            Libelle.SetAttribute("NAME", "ITMDES");
            Libelle.SetAttribute("TYP", "Char");
            Libelle.InnerText = "A SUPPRIMER!!!";
            Rootxmldata.AppendChild(Libelle);
            UOM = my_doc.CreateElement("FLD");
            UOM.SetAttribute("NAME", "UOM");
            UOM.SetAttribute("TYP", "Char");
            UOM.InnerText = "UN";
            Rootxmldata.AppendChild(UOM);
            LINACC1 = my_doc.CreateElement("FLD");
            LINACC1.SetAttribute("NAME", "LINACC1");
            LINACC1.SetAttribute("TYP", "Char");
            LINACC1.InnerText = "471001";
            Rootxmldata.AppendChild(LINACC1);
            VAT1 = my_doc.CreateElement("FLD");
            VAT1.SetAttribute("NAME", "VAT1");
            VAT1.SetAttribute("TYP", "Char");
            VAT1.InnerText = "FR001";
            Rootxmldata.AppendChild(VAT1);
            NETPRI = my_doc.CreateElement("FLD");
            NETPRI.SetAttribute("NAME", "NETPRI");
            NETPRI.SetAttribute("TYP", "Decimal");
            Rootxmldata.AppendChild(NETPRI);

            //***Tag X3 TAB********
            //Tag principal
            XmlElement PIH3_CONT;
            XmlElement Rootxmldata1;
            XmlElement INVDTA1;
            XmlElement INVDTAAMT1;
            // Table PIH1_3 holds a single LIN numbered 1 with INVDTA1 set to 6 and INVDTAAMT1 set
            // to the ecoContrib text.
            PIH3_CONT = my_doc.CreateElement("TAB");
            PIH3_CONT.SetAttribute("ID", "PIH1_3");
            PIH3_CONT.SetAttribute("SIZE", "4");
            my_root.AppendChild(PIH3_CONT);

            //tags secondaires
            Rootxmldata1 = my_doc.CreateElement("LIN");
            Rootxmldata1.SetAttribute("NUM", "1");
            PIH3_CONT.AppendChild(Rootxmldata1);
            INVDTA1 = my_doc.CreateElement("FLD");
            INVDTA1.SetAttribute("NAME", "INVDTA1");
            INVDTA1.SetAttribute("TYP", "Integer");
            INVDTA1.InnerText = "6";
            Rootxmldata1.AppendChild(INVDTA1);
            INVDTAAMT1 = my_doc.CreateElement("FLD");
            INVDTAAMT1.SetAttribute("NAME", "INVDTAAMT1");
            INVDTAAMT1.SetAttribute("TYP", "Decimal");
            INVDTAAMT1.InnerText = ecoContrib;
            Rootxmldata1.AppendChild(INVDTAAMT1);

            //***Tag X3 FLD Actif/Bloqué********
            //Tag principal
            XmlElement PAZ;
            // PAZ is added only for the exact, case-sensitive value "Attente" (sent as 1); any
            // other Statut leaves the field out of the request.
            if (Statut == "Attente")
            {
                PAZ = my_doc.CreateElement("FLD");
                PAZ.SetAttribute("NAME", "PAZ");
                PAZ.InnerText = "1";
                my_root.AppendChild(PAZ);
            }

            //***Tag X3 GRP********
            //Tag principal
            XmlElement PIH1_5;
            XmlElement DES;
            XmlElement ITM;
            // Group PIH1_5 holds the DES list of three ITM entries in the order Comm1, Comm2,
            // Comm3, matching its SIZE of 3.
            PIH1_5 = my_doc.CreateElement("GRP");
            PIH1_5.SetAttribute("ID", "PIH1_5");
            my_root.AppendChild(PIH1_5);
            //tags secondaires
            DES = my_doc.CreateElement("LST");
            DES.SetAttribute("NAME", "DES");
            DES.SetAttribute("SIZE", "3");
            DES.SetAttribute("TYPE", "Char");
            PIH1_5.AppendChild(DES);
            ITM = my_doc.CreateElement("ITM");
            ITM.InnerText = Comm1;
            DES.AppendChild(ITM);
            ITM = my_doc.CreateElement("ITM");
            ITM.InnerText = Comm2;
            DES.AppendChild(ITM);
            ITM = my_doc.CreateElement("ITM");
            ITM.InnerText = Comm3;
            DES.AppendChild(ITM);


            string my_xml = my_doc.OuterXml;
            // The whole document goes to save on object ZPIH; status 1 is the only value treated
            // as success.
            result = ws.save(xmlcc, "ZPIH", my_xml);
            if(result.status == 1)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // The reply is parsed as a separate document so its nodes can be reached by
                // position.
                xmlDoc.LoadXml(result.resultXml);
                XmlElement xmlRoot = xmlDoc.DocumentElement;
                // The X3 number is taken by position: the fifth child of the first child under the
                // result root. This depends on the order of the returned fields.
                r.numX3 = xmlRoot.ChildNodes.Item(0).ChildNodes.Item(4).InnerText;

            }
            else
            {
                // "NC" is what callers receive when X3 rejects the invoice; the error text itself
                // is written into DocuWare rather than returned.
                r.numX3 = "NC";

                //Ici on inscrit dans l'index ERREUR du document l'erreur recuperée dans le retour de X3
                var sc = DocuWare.Platform.ServerClient.ServiceConnection.Create(
                          new Uri("http://docuware.example/DocuWare/Platform"),
                          "<DOCUWARE_USER>",
                          "<DOCUWARE_PASSWORD>");
                // Only the first organization of the connection is searched.
                DocuWare.Platform.ServerClient.Organization myOrg = sc.Organizations[0];
                string filecabinetGuid = "7f28465a-08e1-4500-a082-5c4d51f28e86";
                // best way to fetch the right filecabinet is filtering by the GUID
                List<DocuWare.Platform.ServerClient.FileCabinet> filecabinets = myOrg.GetFileCabinetsFromFilecabinetsRelation().FileCabinet;
                // The loop counts cabinets until it reaches the one whose Id equals the GUID. That
                // count is then used as an index into a second fetch of the list, which assumes
                // both fetches return the cabinets in the same order.
                int indexFileCabinet = 0;
                foreach (DocuWare.Platform.ServerClient.FileCabinet fc in filecabinets)
                {
                    if (fc.Id == filecabinetGuid) break;
                    indexFileCabinet++;
                }
                DocuWare.Platform.ServerClient.FileCabinet myFilecabinet = myOrg.GetFileCabinetsFromFilecabinetsRelation().FileCabinet[indexFileCabinet];
                DocuWare.Platform.ServerClient.DialogInfos myDialogInfos = myFilecabinet.GetDialogInfosFromSearchesRelation();
                // The cabinet's first search dialog is the one queried.
                DocuWare.Platform.ServerClient.Dialog myDialog = myDialogInfos.Dialog[0].GetDialogFromSelfRelation();
                // Both conditions must hold: CODE_FOURNISSEUR equal to CodeTiers and DWDOCID equal
                // to DocID.
                DocuWare.Platform.ServerClient.DialogExpression expression = new DocuWare.Platform.ServerClient.DialogExpression { Operation = DocuWare.Platform.ServerClient.DialogExpressionOperation.And };
                expression.Condition = new List<DocuWare.Platform.ServerClient.DialogExpressionCondition>
                {
                     DocuWare.Platform.ServerClient.DialogExpressionCondition.Create("CODE_FOURNISSEUR", CodeTiers),
                     DocuWare.Platform.ServerClient.DialogExpressionCondition.Create("DWDOCID", DocID)
                };

                expression.Count = 100; // max results
                // The query returns up to 100 hits; the loop below then keeps only those whose own
                // Id matches.
                DocuWare.Platform.ServerClient.DocumentsQueryResult allQueryResults = myDialog.Query.PostToDialogExpressionRelationForDocumentsQueryResult(expression);
                    foreach (DocuWare.Platform.ServerClient.Document doc in allQueryResults.Items)
                    {
                        // Only a document whose Id, as text, equals DocID is updated; its ERREUR
                        // field receives the text of the first message X3 returned.
                        if(doc.Id.ToString() == DocID)
                        {
                            //Creation du doc index Field pour creer le nouveau
                            var newDocumentIndexFields = new DocuWare.Platform.ServerClient.DocumentIndexFields { Field = new List<DocuWare.Platform.ServerClient.DocumentIndexField> { DocuWare.Platform.ServerClient.DocumentIndexField.Create("ERREUR", result.messages[0].message) } };

                            // Lancer la modification en relation avec l'Id du document String
                            doc.PutToFieldsRelationForDocumentIndexFields(newDocumentIndexFields);                        }
                    }                
            }

            // Returns either the X3 number or "NC"; the other properties of r are not set here.
            return r.numX3;
        }

        /// <summary>
        /// Creates a general-expense invoice in X3 object ZBIS from header values, a single
        /// accounting line and three comments, and returns the new number or "NC". Unlike
        /// CreationDeFacture, nothing is written to DocuWare on failure.
        /// </summary>
        [WebMethod]
        public string CreationDeFactureFraisGeneraux(
            string Site,
            string TypeFacture,
            string DocID,
            string CodeTiers,
            string DateComptable,
            string DateFacture,
            string montantHT,
            string montantTTC,
            string Codecomptable,
            string AX1,
            string AX2,
            string AX3,
            string AX4,
            string FacFournisseur,
            string Comm1,
            string Comm2,
            string Comm3,
            string Collectif)
        {
            SomeResultObject r = new SomeResultObject();

            //****Connexion et Appel du Web Service X3 via le WSDL******
            CAdxCallContext xmlcc = new CAdxCallContext();
            xmlcc.codeLang = "FRA";
            // Same context and client setup as CreationDeFacture, repeated so each web method
            // stands alone.
            xmlcc.poolAlias = "CFGVTEST"; //**************************************************Attention Base TEST ou PROD*******************************************
            xmlcc.requestConfig = "adxwss.trace.on=on&adonix.trace.on=on;";

            CAdxWebServiceXmlCCServiceBasic ws = new CAdxWebServiceXmlCCServiceBasic();
            ws.BasicAuth = true;
            ws.Credentials = new NetworkCredential("<X3_USER>", "<X3_PASSWORD>");

            CAdxResultXml result;
            //****Structure du message XML avec tag X3 PARAM******
            XmlDocument my_doc;
            XmlElement my_root;
            my_doc = new XmlDocument();
            my_root = my_doc.CreateElement("PARAM");
            my_doc.AppendChild(my_root);
            //****Variables de la date******
            string[] Daty = null;
            string AnnMoiJour = null;
            if (DateComptable != null && DateComptable.Length > 0)
            {
                Daty = DateComptable.Split('/');
                if (Daty.Length > 2)
                {
                    AnnMoiJour = Daty[2] + Daty[1] + Daty[0];
                }
            }
            //****Variables de la date******
            string[] DatyFac = (DateFacture ?? "").Split('/');
            string AnnMoiJourFac = DatyFac.Length > 2 ? DatyFac[2] + DatyFac[1] + DatyFac[0] : null;
            //***Array du tag X3 PARAM
            string[] X3tagsParam = { "FCY", "PIVTYP", "ACCDAT", "BPRDAT", "BPR", "ZDWID", "AMTNOT", "AMTATI", "ACC1", "BPRVCR", "BPRSAC" };
            // ACC1 stays in the arrays so later lookups can find it, but the loop below skips it
            // in PARAM; the account code goes only into the line table.
            string[] X3datasParam = { Site, TypeFacture, AnnMoiJour, AnnMoiJourFac, CodeTiers, DocID, montantHT, montantTTC, Codecomptable, FacFournisseur, Collectif };

            XmlElement elem;
            for (int i = 0; i < X3tagsParam.Length; i++)
            {
                if(X3tagsParam[i] != "ACC1")
                {
                    elem = my_doc.CreateElement("FLD");
                    elem.SetAttribute("NAME", X3tagsParam[i]);
                    // Only AMTNOT and AMTATI get TYPE Decimal; the other header fields carry no
                    // TYPE attribute.
                    if(X3tagsParam[i] == "AMTNOT" || X3tagsParam[i] == "AMTATI")
                    {
                        elem.SetAttribute("TYPE", "Decimal");
                    }
                    elem.InnerText = X3datasParam[i];
                    my_root.AppendChild(elem);
                }
            }

            //***Tag X3 GRP Montant********
            //Tag principal
            XmlElement GRPMont;
            XmlElement GRPAMTNOT;
            XmlElement GRPAMTATI;
            // Group BIS1_1 repeats the two amounts already sent in PARAM. Each value is found by
            // scanning the tag array for its name, so it is whatever sits at the same index in
            // X3datasParam.
            GRPMont = my_doc.CreateElement("GRP");
            GRPMont.SetAttribute("ID", "BIS1_1");
            my_root.AppendChild(GRPMont);
            GRPAMTNOT = my_doc.CreateElement("FLD");
            GRPAMTNOT.SetAttribute("NAME", "AMTNOT");
            GRPAMTNOT.SetAttribute("TYPE", "Decimal");
            for (int i = 0; i < X3tagsParam.Length; i++)
            {
                if (X3tagsParam[i] == "AMTNOT")
                {
                    GRPAMTNOT.InnerText = X3datasParam[i];
                }
            }
            GRPMont.AppendChild(GRPAMTNOT);
            GRPAMTATI = my_doc.CreateElement("FLD");
            GRPAMTATI.SetAttribute("NAME", "AMTATI");
            GRPAMTATI.SetAttribute("TYPE", "Decimal");
            for (int i = 0; i < X3tagsParam.Length; i++)
            {
                if (X3tagsParam[i] == "AMTATI")
                {
                    GRPAMTATI.InnerText = X3datasParam[i];
                }
            }
            GRPMont.AppendChild(GRPAMTATI);

            //***Tag X3 GRP ********
            //Tag principal
            XmlElement GRPXFLGPAZ;
            XmlElement FLDXFLGPAZ;
            // Group BIS1_4 always sends XFLGPAZ set to 1, with its menu label and local menu
            // number, whatever the inputs are.
            GRPXFLGPAZ = my_doc.CreateElement("GRP");
            GRPXFLGPAZ.SetAttribute("ID", "BIS1_4");
            my_root.AppendChild(GRPXFLGPAZ);
            FLDXFLGPAZ = my_doc.CreateElement("FLD");
            FLDXFLGPAZ.SetAttribute("MENULAB", "Bon à Payer");
            FLDXFLGPAZ.SetAttribute("MENULOCAL", "510");
            FLDXFLGPAZ.SetAttribute("NAME", "XFLGPAZ");
            FLDXFLGPAZ.SetAttribute("TYPE", "Integer");
            FLDXFLGPAZ.InnerText = "1";
            GRPXFLGPAZ.AppendChild(FLDXFLGPAZ);

            //***Tag X3 TAB********
            //Tag principal
            XmlElement BIS3_2;
            XmlElement Rootxmldata;
            XmlElement NUMLIG;
            XmlElement FCYLIN;
            XmlElement ACC1;
            XmlElement AMTNOTLIN;
            XmlElement BPRLIN;
            XmlElement CCE1;
            XmlElement CCE2;
            XmlElement CCE3;
            XmlElement CCE4;
            // Table BIS3_2 has a single LIN 1 for the accounting line: site, account, pre-tax
            // amount, third party, and the analytic axes AX1 to AX4 as CCE1 to CCE4.
            BIS3_2 = my_doc.CreateElement("TAB");
            BIS3_2.SetAttribute("ID", "BIS3_2");
            BIS3_2.SetAttribute("SIZE", "1");
            BIS3_2.SetAttribute("DIM", "500");
            my_root.AppendChild(BIS3_2);

            //tags secondaires
            Rootxmldata = my_doc.CreateElement("LIN");
            Rootxmldata.SetAttribute("NUM", "1");
            BIS3_2.AppendChild(Rootxmldata);
            NUMLIG = my_doc.CreateElement("FLD");
            NUMLIG.SetAttribute("NAME", "NUMLIG");
            NUMLIG.SetAttribute("TYPE", "Integer");
            NUMLIG.InnerText = "0";
            Rootxmldata.AppendChild(NUMLIG);
            FCYLIN = my_doc.CreateElement("FLD");
            FCYLIN.SetAttribute("NAME", "FCYLIN");
            FCYLIN.SetAttribute("TYPE", "Char");
            FCYLIN.InnerText = Site;
            Rootxmldata.AppendChild(FCYLIN);
            ACC1 = my_doc.CreateElement("FLD");
            ACC1.SetAttribute("NAME", "ACC1");
            ACC1.SetAttribute("TYPE", "Char");
            // The loop only checks that ACC1 is in the tag array and then writes Codecomptable
            // directly. If the tag were removed from the array, ACC1 would never be appended to
            // the line.
            for (int i = 0; i < X3tagsParam.Length; i++)
            {
                if (X3tagsParam[i] == "ACC1")
                {
                    ACC1.InnerText = Codecomptable;
                    Rootxmldata.AppendChild(ACC1);
                }
            }
            AMTNOTLIN = my_doc.CreateElement("FLD");
            AMTNOTLIN.SetAttribute("NAME", "AMTNOTLIN");
            AMTNOTLIN.SetAttribute("TYPE", "Integer");
            // AMTNOTLIN takes the montantHT text found under AMTNOT, the same value sent in PARAM
            // and in BIS1_1.
            for (int i = 0; i < X3tagsParam.Length; i++)
            {
                if (X3tagsParam[i] == "AMTNOT")
                {
                    AMTNOTLIN.InnerText = X3datasParam[i];
                }
            }
            Rootxmldata.AppendChild(AMTNOTLIN);
            BPRLIN = my_doc.CreateElement("FLD");
            BPRLIN.SetAttribute("NAME", "BPRLIN");
            BPRLIN.SetAttribute("TYPE", "Char");
            BPRLIN.InnerText = CodeTiers;
            Rootxmldata.AppendChild(BPRLIN);
            CCE1 = my_doc.CreateElement("FLD");
            CCE1.SetAttribute("NAME", "CCE1");
            CCE1.SetAttribute("TYPE", "Char");
            CCE1.InnerText = AX1;
            Rootxmldata.AppendChild(CCE1);
            CCE2 = my_doc.CreateElement("FLD");
            CCE2.SetAttribute("NAME", "CCE2");
            CCE2.SetAttribute("TYPE", "Char");
            CCE2.InnerText = AX2;
            Rootxmldata.AppendChild(CCE2);
            CCE3 = my_doc.CreateElement("FLD");
            CCE3.SetAttribute("NAME", "CCE3");
            CCE3.SetAttribute("TYPE", "Char");
            CCE3.InnerText = AX3;
            Rootxmldata.AppendChild(CCE3);
            CCE4 = my_doc.CreateElement("FLD");
            CCE4.SetAttribute("NAME", "CCE4");
            CCE4.SetAttribute("TYPE", "Char");
            CCE4.InnerText = AX4;
            Rootxmldata.AppendChild(CCE4);

            //***Tag X3 GRP********
            //Tag principal
            XmlElement GRPCommentaire;
            XmlElement DES;
            XmlElement ITM;
            // Same three-item comment list as in CreationDeFacture, here under group BIS1_2.
            GRPCommentaire = my_doc.CreateElement("GRP");
            GRPCommentaire.SetAttribute("ID", "BIS1_2");
            my_root.AppendChild(GRPCommentaire);
            DES = my_doc.CreateElement("LST");
            DES.SetAttribute("NAME", "DES");
            DES.SetAttribute("SIZE", "3");
            DES.SetAttribute("TYPE", "Char");
            GRPCommentaire.AppendChild(DES);
            ITM = my_doc.CreateElement("ITM");
            ITM.InnerText = Comm1;
            DES.AppendChild(ITM);
            ITM = my_doc.CreateElement("ITM");
            ITM.InnerText = Comm2;
            DES.AppendChild(ITM);
            ITM = my_doc.CreateElement("ITM");
            ITM.InnerText = Comm3;
            DES.AppendChild(ITM);


            string my_xml = my_doc.OuterXml;
            // Saved to object ZBIS; status 1 is again the only success value.
            result = ws.save(xmlcc, "ZBIS", my_xml);
            if (result.status == 1)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(result.resultXml);
                XmlElement xmlRoot = xmlDoc.DocumentElement;
                // Here the number is the seventh child of the first child under the result root,
                // so it relies on the field positions in the ZBIS response.
                r.numX3 = xmlRoot.ChildNodes.Item(0).ChildNodes.Item(6).InnerText;

            }
            else
            {
                r.numX3 = "NC";
            }

            return r.numX3;
        }

        /// <summary>
        /// Changes the PAZ status of an existing ZBIS record identified by NumX3 and returns the
        /// text of the first message X3 sends back.
        /// </summary>
        [WebMethod]
        public string ModificationDeFacture(
            string NumX3,
            string Statut)
        {
            
            //****Connexion et Appel du Web Service X3 via le WSDL******
            CAdxCallContext xmlcc = new CAdxCallContext();
            xmlcc.codeLang = "FRA";
            xmlcc.poolAlias = "CFGVTEST"; //**************************************************Attention Base TEST ou PROD*******************************************
            xmlcc.requestConfig = "adxwss.trace.on=on&adonix.trace.on=on;";

            CAdxWebServiceXmlCCServiceBasic ws = new CAdxWebServiceXmlCCServiceBasic();
            ws.BasicAuth = true;
            ws.Credentials = new NetworkCredential("<X3_USER>", "<X3_PASSWORD>");

            //Numero de Dossier
            CAdxResultXml result;
            // A single key entry named "0" carries the record number that modify targets.
            CAdxParamKeyValue[] key = new CAdxParamKeyValue[1];
            key[0] = new CAdxParamKeyValue();
            key[0].key = "0";
            key[0].value = NumX3;
           
            //****Structure du message XML avec tag X3 PARAM******
            XmlDocument my_doc;
            XmlElement my_root;
            my_doc = new XmlDocument();
            my_root = my_doc.CreateElement("PARAM");
            my_doc.AppendChild(my_root);
            //***Tag X3 PARAM
            string X3tagParam = "PAZ";
            XmlElement elem;
            elem = my_doc.CreateElement("FLD");
            elem.SetAttribute("NAME", X3tagParam);

            // The mapping is Attente to 1, Litige to 2, Avoir to 3 and Bon à payer to 4, matched
            // exactly and case-sensitively. Any other Statut leaves PAZ with no text, and the
            // field is still sent.
            if (Statut == "Attente")
            {
                elem.InnerText = "1";
            }
            if (Statut == "Litige")
            {
                elem.InnerText = "2";
            }
            if (Statut == "Avoir")
            {
                elem.InnerText = "3";
            }
            if (Statut == "Bon à payer")
            {
                elem.InnerText = "4";
            }
            my_root.AppendChild(elem);
            string my_xml = my_doc.OuterXml;
            // Only PAZ is in the PARAM document, so no other field of the record is part of this
            // request.
            result = ws.modify(xmlcc, "ZBIS", key, my_xml);

            // Only messages[0] is read and status is not checked, so callers always get a message
            // string back.
            return result.messages[0].message;
        }

        /// <summary>
        /// Runs the MAJBAP subprogram with ZNUM and ZPAZ, and reports "OK" when status is 1,
        /// otherwise "KO".
        /// </summary>
        [WebMethod]
        public string ModifBAP(string NumX3, string PazBap, string Retour)
        {
            SomeResultObject r = new SomeResultObject();

            //****Connexion et Appel du Web Service X3 via le WSDL******
            CAdxCallContext xmlcc = new CAdxCallContext();
            xmlcc.codeLang = "FRA";
            xmlcc.poolAlias = "CFGVTEST"; //**************************************************Attention Base TEST ou PROD*******************************************
            xmlcc.requestConfig = "adxwss.trace.on=on&adonix.trace.on=on;";

            CAdxWebServiceXmlCCServiceBasic ws = new CAdxWebServiceXmlCCServiceBasic();
            ws.BasicAuth = true;
            ws.Credentials = new NetworkCredential("<X3_USER>", "<X3_PASSWORD>");

            CAdxResultXml result;
            //****Structure du message XML avec tag X3 PARAM******
            XmlDocument my_doc;
            XmlElement my_root;
            my_doc = new XmlDocument();
            my_root = my_doc.CreateElement("PARAM");
            my_doc.AppendChild(my_root);
            // Paz defaults to "1", so an unrecognized PazBap is sent as 1, the same as Attente;
            // ModificationDeFacture instead sends such a value empty.
            string Paz = "1";
            if (PazBap == "Attente")
            {
                Paz = "1";
            }
            if (PazBap == "Litige")
            {
                Paz = "2";
            }
            if (PazBap == "Avoir")
            {
                Paz = "3";
            }
            if (PazBap == "Bon à payer")
            {
                Paz = "4";
            }

            //***Array du tag X3 PARAM
            string[] X3tagsParam = { "ZNUM", "ZPAZ" };
            // For example, NumX3 "A" with PazBap "Litige" produces FLD ZNUM containing A and FLD
            // ZPAZ containing 2.
            string[] X3datasParam = { NumX3, Paz };

            XmlElement elem;
            for (int i = 0; i < X3tagsParam.Length; i++)
            {
                elem = my_doc.CreateElement("FLD");
                elem.SetAttribute("NAME", X3tagsParam[i]);
                elem.InnerText = X3datasParam[i];
                my_root.AppendChild(elem);
            }

            string my_xml = my_doc.OuterXml;
            // run calls the MAJBAP subprogram with the parameters, unlike save and modify, which
            // act on an object.
            result = ws.run(xmlcc, "MAJBAP", my_xml);
            if (result.status == 1)
            {
                // The incoming Retour value is always overwritten, so the parameter only serves as
                // the variable that is returned.
                Retour = "OK";

            }
            else
            {
                Retour = "KO";
            }
            return Retour;
        }
        

        /// <summary>
        /// Holds a download's content type, file name, nullable length and data stream.
        /// </summary>
        public class FileDownloadResult
        {
            public string ContentType { get; set; }
            public string FileName { get; set; }
            public long? ContentLength { get; set; }
            public Stream Stream { get; set; }
        }
        
        //*****Function que nous n'utilisons plus mais a conserver*******
        public static string RemoveSpecialChar(string inputString)
        {
            // Each pattern replaces a run of accented letters with one unaccented lowercase
            // letter, capitals included, so "ÉTÉ" becomes "eTe" and "éè" together collapse to a
            // single "e". Letters outside these lists pass through unchanged, and a null input
            // makes Regex.Replace throw.
            string content = inputString;
            content = Regex.Replace(content, "(à|á|ä|â|ã|å|À|Á|Â|Ã|Ä|Å)+", "a");
            content = Regex.Replace(content, "(é|è|ê|ë|È|É|Ê|Ë)+", "e");
            content = Regex.Replace(content, "(ì|í|ï|î|Ì|Í|Î|Ï)+", "i");
            content = Regex.Replace(content, "(ò|ó|ö|ô|Ò|Ó|Ô|Õ|Ö)+", "o");
            content = Regex.Replace(content, "(ü|û|ù|ú|Ù|Ú|Û|Ü)+", "u");
            content = Regex.Replace(content, "(ÿ|ý|Ý)+", "y");
            content = Regex.Replace(content, "(ç|Ç)+", "c");
            content = Regex.Replace(content, "(ñ)+", "n");
            return content;
        }

        //***Function XML pour appeler la signature eidasconnect****
        public static string AssociateXML(
            string userID,
            string userLastName,
            string userFirstName,
            string userTitle,
            string userEmail,
            string userOrganisation,
            string userVille,
            string userCountry,
            string UserPhone)
        {
            // Builds the ondemand request with XmlDocument: a UTF-8 declaration, user_uid of type
            // CNI, seven user fields in fixed order, then validate (option true) holding
            // validate_mode of type SMS with the phone number. InnerText assignments escape
            // special characters.
            XmlDocument my_xml = new XmlDocument();

            // Création des noeuds XML
            XmlElement racine = my_xml.CreateElement("ondemand");
            my_xml.AppendChild(racine);

            // Ajout du prologue
            XmlDeclaration dec = my_xml.CreateXmlDeclaration("1.0", "UTF-8", null);
            // The declaration is inserted ahead of the root that is already appended, because it
            // has to come first for the document to be well-formed.
            my_xml.InsertBefore(dec, racine);

            // Création noeud ID du Client
            XmlElement userCni = my_xml.CreateElement("user_uid");
            userCni.SetAttribute("type", "CNI");
            userCni.InnerText = userID;
            racine.AppendChild(userCni);

            // Création et ajout des noeuds enfants
            string[] my_TagList = { "user_lastname", "user_firstname", "user_title", "user_email", "user_organization", "user_city", "user_country" };
            // Names and values are paired by index; userID and UserPhone are not in these arrays
            // because they go into user_uid and validate_mode.
            string[] my_TagData = { userLastName, userFirstName, userTitle, userEmail, userOrganisation, userVille, userCountry };

            for (int i = 0; i < my_TagList.Length; i++)
            {
                XmlElement tags = my_xml.CreateElement(my_TagList[i]);
                tags.InnerText = my_TagData[i];
                racine.AppendChild(tags);
            }

            // Noeud Validate
            XmlElement validate = my_xml.CreateElement("validate");
            validate.SetAttribute("option", "true");
            racine.AppendChild(validate);

            // Noeud Validate mode
            XmlElement validate_mode = my_xml.CreateElement("validate_mode");
            validate_mode.SetAttribute("type", "SMS");
            validate_mode.InnerText = UserPhone;
            // validate_mode is appended to validate, not to the root, so it is nested one level
            // deeper.
            validate.AppendChild(validate_mode);

            // InnerXml of an XmlDocument includes the declaration, so the returned string starts
            // with it.
            return my_xml.InnerXml;
        }

        //***Function XML pour appeler la signature eidasconnect en Chaine de caractere****
        public static string AssociateXML2(
            string userID,
            string userLastName,
            string userFirstName,
            string userTitle,
            string userEmail,
            string userOrganisation,
            string userVille,
            string userCountry,
            string UserPhone)
        {
            // Création des noeuds XML
            string prologue = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
            // Produces the same element layout as AssociateXML by concatenating strings. The seven
            // user fields pass through SecurityElement.Escape, so characters such as & or < become
            // entities.
            string tag1 = "<ondemand>";
            string Tag2 = "<user_uid type=\"CNI\">" + userID + "</user_uid> ";

            // Création et ajout des noeuds enfants
            string[] my_TagList = { "user_lastname", "user_firstname", "user_title", "user_email", "user_organization", "user_city", "user_country" };
            string[] my_TagData = { userLastName, userFirstName, userTitle, userEmail, userOrganisation, userVille, userCountry };
            string[] data_Tag = { "", "", "", "", "", "", "" };

            for (int i = 0; i < my_TagList.Length; i++)
            {
                data_Tag[i] = "<" + my_TagList[i] + ">" + System.Security.SecurityElement.Escape(my_TagData[i]) + "</" + my_TagList[i] + ">";
            }

            // Noeud Validate
            string validate = "<validate option=\"true\">";

            // Noeud Validate mode
            string validate_mode = "<validate_mode type=\"SMS\">" + UserPhone + "</validate_mode>";

            // Closes validate before ondemand, which matches validate_mode being nested inside
            // validate.
            string fermTag = "</validate></ondemand>";

            // The pieces are joined in document order with no line breaks between them.
            string xmlPropre = prologue + tag1 + Tag2 + data_Tag[0] + data_Tag[1] + data_Tag[2] + data_Tag[3] + data_Tag[4] + data_Tag[5] + data_Tag[6] + validate + validate_mode + fermTag;

            return xmlPropre;
        }

        //Lecture du code de statut HTTP de la derniere reponse d'un WebClient
        private int GetStatusCode(WebClient client, out string statusDescription)
        {
            // Reads the WebClient's private m_WebResponse field by reflection to get the last
            // response's status. If that field does not exist or does not hold an HttpWebResponse,
            // the method returns 0 with a null description.
            FieldInfo fi = client.GetType().GetField("m_WebResponse", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fi != null)
            {
                HttpWebResponse response = fi.GetValue(client) as HttpWebResponse;
                if (response != null)
                {
                    statusDescription = response.StatusDescription;
                    return (int)response.StatusCode;
                }
            }

            statusDescription = null;
            return 0;
        }

        //Client du Web Service X3 avec authentification Basic ou OAuth
        public class CAdxWebServiceXmlCCServiceBasic : CAdxWebServiceXmlCCService
        {
            /// <summary>
            /// Chooses which of the two Authorization headers GetWebRequest builds; false by
            /// default.
            /// </summary>
            public bool BasicAuth
            {
                get { return _basicAuth; }
                set { _basicAuth = value; }
            }

            /// <summary>
            /// The token is used only when BasicAuth is false; it defaults to an empty string,
            /// which still produces a "Bearer " header.
            /// </summary>
            public string AccessToken
            {
                get { return _accessToken; }
                set { _accessToken = value; }
            }

            protected override WebRequest GetWebRequest(Uri uri)
            {
                // Sets the process-wide ServicePointManager protocol to TLS 1.2 on every request,
                // which also affects other connections in the same application domain.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest ret = (HttpWebRequest)base.GetWebRequest(uri);
                NetworkCredential myNetworkCredential = Credentials as NetworkCredential;
                if (BasicAuth == true) // Basic Auth
                {
                    if (myNetworkCredential != null)
                    {
                        // The header is built directly instead of waiting for a challenge:
                        // Domain\User:Password when a domain is set, otherwise User:Password, then
                        // Base64 over Encoding.Default bytes. For user "u" and password "p" with
                        // no domain, this gives "u:p" and then "dTpw". Without a NetworkCredential
                        // no header is added.
                        string authInfo = ((myNetworkCredential.Domain != null && myNetworkCredential.Domain.Length > 0) ? myNetworkCredential.Domain + @"\" : string.Empty) + myNetworkCredential.UserName + ":" + myNetworkCredential.Password;
                        authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                        ret.Headers["Authorization"] = "Basic " + authInfo;
                    }
                }
                else // OAUTH
                {
                    ret.Headers["Authorization"] = "Bearer " + AccessToken;
                }
                return ret;
            }

            private bool _basicAuth = false;
            private string _accessToken = "";
        }

        /// <summary>
        /// Result holder whose numX3 carries the creation methods' return value; ErrorMessage and
        /// ContainsErrors are not set anywhere in this class.
        /// </summary>
        public class SomeResultObject
        {
            public string ErrorMessage { get; set; }
            public bool ContainsErrors { get; set; }
            public string numX3 { get; set; }
        }
    }

    /// <summary>
    /// Plain data holder for a version number, a name and extra text.
    /// </summary>
    public class DocuWareVersion
    {
        public double Version { get; set; }

        public string Name { get; set; }

        public string AdditionalInformation { get; set; }
    }
    /// <summary>
    /// Namespace-level class without numX3; code inside Dorvatro uses the nested class of the same
    /// name instead.
    /// </summary>
    public class SomeResultObject
    {
        public string ErrorMessage { get; set; }
        public bool ContainsErrors { get; set; }
    }
}
