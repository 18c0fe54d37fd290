/*
 * Keeps a user's notes for one publication in an XML file shaped root/note/nota. The constructor
 * loads the file once, and the whole file is saved after each change. LoadNota, EditNota and
 * DeleteNota find a nota by id and, unless the note is global, by its absolute page when set or
 * else by its page number. EditNota marks what it writes with user="1". The static
 * MergeDefaultNotes checks that mark, so copying default notes into a document's file leaves user
 * text alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorroVel
{
  public class NoteManager
  {
    private XDocument _XmlDoc;
    private String _XFilePath;
    private Pubblicazione _Pubblicazione;

    public NoteManager(Pubblicazione pub)
    {
      _Pubblicazione = pub;

      var notePath = DataManager.Get<ISettingsManager>().Settings.NotePath;
      // All PDF publications share one "pdf.xml" file. Any other publication gets a file named
      // after its ID, e.g. ID 42 gives "42.xml" in the notes folder.
      if (_Pubblicazione.IsPDF)
      {
        _XFilePath = Path.Combine(notePath, "pdf.xml");
      }
      else
      {
        _XFilePath = Path.Combine(notePath, _Pubblicazione.ID + ".xml");
      }

      if (File.Exists(_XFilePath))
      {
        _XmlDoc = XDocument.Load(_XFilePath);
      }
      else
      {
        // A missing file is created at once with an empty note container, so later calls can rely
        // on Descendants("note").First() finding it.
        if (!Directory.Exists(notePath))
          Directory.CreateDirectory(notePath);
        _XmlDoc = new XDocument();
        XElement root = new XElement("root");
        root.Add(new XElement("note"));
        _XmlDoc.Add(root);
        _XmlDoc.Save(_XFilePath);

      }
    }

    public List<NotaUtente> GetNote()
    {
      List<NotaUtente> list = new List<NotaUtente>();
      // Notes with empty text are skipped. The sort key is paginaAssoluto when present and
      // non-empty, else pagina: paginaAssoluto="12", pagina="3" sorts at 12, while
      // paginaAssoluto="", pagina="5" sorts at 5. The chosen value must parse as an integer or
      // int.Parse throws.
      foreach (var item in from note in _XmlDoc.Descendants("nota")
                           where note.Value != ""
                           orderby (((note.Attribute("paginaAssoluto") != null) && (note.Attribute("paginaAssoluto").Value != "")) ? int.Parse(note.Attribute("paginaAssoluto").Value) : int.Parse(note.Attribute("pagina").Value)) ascending
                           select note)
      {
        NotaUtente xel = new NotaUtente(item);
        list.Add(xel);
      }
      return list;
    }
    public void LoadNota(NotaUtente nota)
    {
      var xel = _XmlDoc.Descendants("nota").Where(n => n.Attribute("id").Value == nota.ID);
      // A global note is matched by id alone. Others are narrowed by absolute page if set, else by
      // page number, as in EditNota and DeleteNota.
      if (!nota.Globale)
      {
        if (nota.PaginaAbs != null && nota.PaginaAbs != "")
          xel = xel.Where(n => n.Attribute("paginaAssoluto").Value == nota.PaginaAbs);
        else
          xel = xel.Where(n => n.Attribute("pagina").Value == nota.Pagina.ToString());
      }

      // With no match the note's text is cleared and Load is not called, so callers see an empty
      // note rather than an exception.
      if (xel.Count() == 0)
      {
        nota.Testo = "";
        return;
      }
      nota.Load(xel.First());
    }
    public bool EditNota(NotaUtente nota)
    {
      var xel = _XmlDoc.Descendants("nota").Where(n => n.Attribute("id").Value == nota.ID);
      if (!nota.Globale)
      {
        if (nota.PaginaAbs != null && nota.PaginaAbs != "")
          xel = xel.Where(n => n.Attribute("paginaAssoluto").Value == nota.PaginaAbs);
        else
          xel = xel.Where(n => n.Attribute("pagina").Value == nota.Pagina.ToString());
      }

      // With no matching element a new one is appended under the first note container. A null
      // PaginaAbs is written as an empty string, which GetNote then treats as absent and sorts by
      // pagina.
      if (xel.Count() == 0)
      {
        XElement newNota = new XElement("nota");
        newNota.Add(new XAttribute("idDocumento", nota.IdDocumento));
        newNota.Add(new XAttribute("idPubblicazione", nota.IdPubblicazione));
        newNota.Add(new XAttribute("id", nota.ID));
        newNota.Add(new XAttribute("rifNota", nota.Titolo));
        newNota.Add(new XAttribute("codiceProdotto", nota.Codice));
        newNota.Add(new XAttribute("pagina", nota.Pagina.ToString()));
        newNota.Add(new XAttribute("paginaAssoluto", nota.PaginaAbs ?? ""));
        // user="1" marks the text as written by the user, and MergeDefaultNotes will not overwrite
        // such a note.
        newNota.Add(new XAttribute("user", "1"));
        newNota.Add(new XAttribute("inline", (nota.Inline) ? "1" : "0"));
        newNota.Value = nota.Testo;
        _XmlDoc.Descendants("note").First().Add(newNota);
        _XmlDoc.Save(_XFilePath);
      }
      else
      {
        XElement note = xel.First();

        note.Value = nota.Testo;
        if (note.Attribute("user") != null)
          note.Attribute("user").Value = "1";
        else
          note.Add(new XAttribute("user", "1"));
      }
      _XmlDoc.Save(_XFilePath);
      return true;
    }

    public bool DeleteNota(NotaUtente nota)
    {
      var xel = _XmlDoc.Descendants("nota").Where(n => n.Attribute("id").Value == nota.ID);
      if (!nota.Globale)
      {
        if (nota.PaginaAbs != null && nota.PaginaAbs != "")
          xel = xel.Where(n => n.Attribute("paginaAssoluto").Value == nota.PaginaAbs);
        else
          xel = xel.Where(n => n.Attribute("pagina").Value == nota.Pagina.ToString());
      }

      if (xel.Count() == 0)
      {
        return false;
      }
      else
      {
        // The matches are copied to a list first, since removing elements while the lazy query
        // walks Descendants would change the sequence being enumerated. Every match is removed,
        // not only the first.
        foreach (var item in xel.ToList())
        {
          item.Remove();
        }
      }
      _XmlDoc.Save(_XFilePath);
      return true;
    }

    /// <summary>
    /// Default notes with non-empty text are matched against the docId file on id and pagina only.
    /// New ones are copied without a user attribute. An existing one takes the default text only
    /// when its user attribute is not true, so text saved through EditNota survives. The file is
    /// saved after each note.
    /// </summary>
    public static void MergeDefaultNotes(string deafult, string docId)
    {
      var notePath = DataManager.Get<ISettingsManager>().Settings.NotePath;
      var noteFile = Path.Combine(notePath, docId + ".xml");

      XDocument xmlDoc = null;

      if (File.Exists(noteFile))
      {
        xmlDoc = XDocument.Load(noteFile);
      }
      else
      {
        if (!Directory.Exists(notePath))
          Directory.CreateDirectory(notePath);
        xmlDoc = new XDocument();
        XElement root = new XElement("root");
        root.Add(new XElement("note"));
        xmlDoc.Add(root);
        xmlDoc.Save(noteFile);
      }

      foreach (var nota in from note in XDocument.Load(deafult).Descendants("nota")
                           where note.Value != ""
                           orderby int.Parse(note.Attribute("pagina").Value) ascending
                           select note)
      {
        var notaID = XMLUtils.GetStringValue(nota.Attribute("id"));
        var pagina = XMLUtils.GetStringValue(nota.Attribute("pagina"));

        var xel = xmlDoc.Descendants("nota").Where(b => b.Attribute("id").Value == notaID && b.Attribute("pagina").Value == pagina);
        if (xel.Count() == 0)
        {
          XElement newNota = new XElement("nota");
          newNota.Add(new XAttribute("idDocumento", XMLUtils.GetStringValue(nota.Attribute("idDocumento"))));
          newNota.Add(new XAttribute("idPubblicazione", XMLUtils.GetStringValue(nota.Attribute("idPubblicazione"))));
          newNota.Add(new XAttribute("id", XMLUtils.GetStringValue(nota.Attribute("id"))));
          newNota.Add(new XAttribute("rifNota", XMLUtils.GetStringValue(nota.Attribute("rifNota"))));
          newNota.Add(new XAttribute("codiceProdotto", XMLUtils.GetStringValue(nota.Attribute("codiceProdotto"))));
          newNota.Add(new XAttribute("pagina", XMLUtils.GetStringValue(nota.Attribute("pagina"))));
          newNota.Add(new XAttribute("inline", XMLUtils.GetBoolValue(nota.Attribute("inline"))));
          newNota.Add(new XAttribute("paginaAssoluto", XMLUtils.GetStringValue(nota.Attribute("paginaAssoluto"))));
          newNota.Value = nota.Value;
          xmlDoc.Descendants("note").First().Add(newNota);
        }
        else
        {
          var current = xel.First();
          if (!XMLUtils.GetBoolValue(current.Attribute("user")))
            current.Value = nota.Value;
        }
        xmlDoc.Save(noteFile);
      }
    }

    /// <summary>
    /// Pagina is one-based, so page 3 looks in Articoli[2]. A page past the last article, or no
    /// NotaUtente with the same ID on that article, gives false.
    /// </summary>
    public bool NotaIsInline(NotaUtente nota, Documento doc)
    {
      if (nota.Pagina > doc.Articoli.Count)
        return false;

      var xel = doc.Articoli[nota.Pagina - 1].GetElements().Where(n => n is NotaUtente).Select(n => n as NotaUtente).Where(nn => nn.ID == nota.ID);
      if (xel.Count() == 0)
        return false;
      return xel.First().Inline;
    }
  }
}
