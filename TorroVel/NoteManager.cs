/*
 * Stores a publication's user notes as "nota" elements in an XML file under the configured note
 * folder and reads, adds, edits and deletes them there. The constructor picks the file and loads
 * it, creating it first if needed. It then keeps the XDocument in memory, and each change is
 * written back at once. PDF publications share one "pdf.xml" file, so every lookup goes through
 * NoteElements to keep only this publication's notes. A static merge copies default notes into a
 * document's file without overwriting notes a user has edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace TorroVel
{
	public class NoteManager
	{
		/// <summary>
		/// In-memory copy of the note file; EditNota, DeleteNota and the constructor save it back
		/// to _XFilePath after changing it.
		/// </summary>
		XDocument _XmlDoc;
		string _XFilePath;
		Pubblicazione _Pubblicazione;

		public NoteManager (Pubblicazione pub)
		{
			_Pubblicazione = pub;
			// A PDF publication uses the shared "pdf.xml"; any other uses "<ID>.xml", so a
			// publication with ID "42" reads and writes "42.xml".
			string basePath = DataManager.Get<ISettingsManager>().Settings.NotePath;
			if (_Pubblicazione.IsPDF)
				_XFilePath = System.IO.Path.Combine(basePath, "pdf.xml");
			else
				_XFilePath = System.IO.Path.Combine(basePath, _Pubblicazione.ID + ".xml");

			if (File.Exists(_XFilePath))
			{
				_XmlDoc = XDocument.Load(_XFilePath);
			}
			else
			{
				// A new file gets the skeleton root/note; EditNota appends new notes under the
				// first "note" element, so that element must exist.
				if (!Directory.Exists(basePath))
					Directory.CreateDirectory(basePath);
				_XmlDoc = new XDocument();
				_XmlDoc.Add(new XElement("root", new XElement("note")));
				_XmlDoc.Save(_XFilePath);
			}
		}

		/// <summary>
		/// The notes of this publication: in the shared "pdf.xml" only those whose idPubblicazione
		/// is this publication's ID.
		/// </summary>
		IEnumerable<XElement> NoteElements()
		{
			// For a non-PDF publication the first test is true and short-circuits, so every "nota"
			// in its own file is returned.
			return _XmlDoc.Descendants("nota").Where(n => !_Pubblicazione.IsPDF || XMLUtils.GetStringValue(n.Attribute("idPubblicazione")) == _Pubblicazione.ID);
		}

		public List<NotaUtente> GetNote()
		{
			var rtNote = new List<NotaUtente>();

			// Notes with empty text are skipped. The sort key is paginaAssoluto when present and
			// non-empty, else pagina: paginaAssoluto "12" with pagina "3" sorts at 12. A
			// non-numeric value makes int.Parse throw.
			var notesDB = NoteElements()
				.Where(b => b.Value != "")
				.OrderBy(b => b.Attribute("paginaAssoluto") != null && b.Attribute("paginaAssoluto").Value != "" ? int.Parse(b.Attribute("paginaAssoluto").Value) : int.Parse(b.Attribute("pagina").Value));

			foreach (var n in notesDB)
			{
				var newNota = new NotaUtente(n);
				rtNote.Add(newNota);
			}

			return rtNote;
		}

		public void LoadNota(NotaUtente nota)
		{
			// A note is found by id. A non-global note must also match its absolute page when one
			// is set, or otherwise its page number, so the same id can exist on several pages.
			var xNote = NoteElements().Where(n => n.Attribute("id").Value == nota.ID);
			if (!nota.Globale)
			{
				if (nota.PaginaAbs != null && nota.PaginaAbs != "")
					xNote = xNote.Where(n => n.Attribute("paginaAssoluto").Value == nota.PaginaAbs);
				else
					xNote = xNote.Where(n => n.Attribute("pagina").Value == nota.Pagina.ToString());
			}

			// With no match the note's text is cleared rather than left over from earlier use.
			if (xNote.Count() == 0)
			{
				nota.Testo = "";
				return;
			}
			nota.Load(xNote.First());
		}

		public bool EditNota(NotaUtente nota)
		{
			var xNote = NoteElements().Where(b => b.Attribute("id").Value == nota.ID);
			if (!nota.Globale)
			{
				if (nota.PaginaAbs != null && nota.PaginaAbs != "")
					xNote = xNote.Where(n => n.Attribute("paginaAssoluto").Value == nota.PaginaAbs);
				else
					xNote = xNote.Where(n => n.Attribute("pagina").Value == nota.Pagina.ToString());
			}

			if (xNote.Count() == 0)
			{
				// A new note takes every attribute from the NotaUtente; a null PaginaAbs is stored
				// as an empty string, which GetNote then treats as absent.
				XElement newNote = new XElement("nota");
				newNote.Add(new XAttribute("idDocumento", nota.IdDocumento));
				newNote.Add(new XAttribute("idPubblicazione", nota.IdPubblicazione));
				newNote.Add(new XAttribute("id", nota.ID));
				newNote.Add(new XAttribute("rifNota", nota.Titolo));
				newNote.Add(new XAttribute("codiceProdotto", nota.Codice));
				newNote.Add(new XAttribute("pagina", nota.Pagina.ToString()));
				newNote.Add(new XAttribute("paginaAssoluto", (nota.PaginaAbs ?? "").ToString()));
				// user="1" marks the note as written by the user; MergeDefaultNotes reads this
				// attribute to decide whether a default may overwrite the text.
				newNote.Add(new XAttribute("user", "1"));
				newNote.Add(new XAttribute("inline", nota.Inline ? "1" : "0"));
				newNote.Value = nota.Testo;
				_XmlDoc.Descendants("note").First().Add(newNote);

				_XmlDoc.Save(_XFilePath);
			}
			else
			{
				// When several elements match, only the first is updated.
				var noteXml = xNote.First();
				noteXml.Value = nota.Testo;
				if (noteXml.Attribute("user") != null)
					noteXml.Attribute("user").Value = "1";
				else
					noteXml.Add(new XAttribute("user", "1"));
			}

			_XmlDoc.Save(_XFilePath);
			// Returns true on every path; a failing Save throws instead of returning false.
			return true;
		}

		public bool DeleteNota(NotaUtente nota)
		{
			var xNote = NoteElements().Where(b => b.Attribute("id").Value == nota.ID);
			if (!nota.Globale)
			{
				if (nota.PaginaAbs != null && nota.PaginaAbs != "")
					xNote = xNote.Where(n => n.Attribute("paginaAssoluto").Value == nota.PaginaAbs);
				else
					xNote = xNote.Where(n => n.Attribute("pagina").Value == nota.Pagina.ToString());
			}

			if (xNote.Count() == 0)
			{
				return false;
			}
			// The matches are copied to a list first, because removing elements while the lazy
			// query still walks the document would change the sequence under it.
			var xTags = xNote.ToList();
			foreach (var x in xTags)
            {
				x.Remove();
            }
			_XmlDoc.Save(_XFilePath);
			return true;
		}

		/// <summary>
		/// Merges the notes of the default file deafult into the file "&lt;docId&gt;.xml", creating
		/// that file with the root/note skeleton if it is missing.
		/// </summary>
		public static void MergeDefaultNotes(string deafult, string docId)
		{
			//Creo file se non esiste
			string basePath = DataManager.Get<ISettingsManager>().Settings.NotePath;
			string NotePath = System.IO.Path.Combine(basePath, docId + ".xml");
			XDocument XmlDoc = null;

			if (File.Exists(NotePath))
			{
				XmlDoc = XDocument.Load(NotePath);
			}
			else
			{
				if (!Directory.Exists(basePath))
					Directory.CreateDirectory(basePath);
				XmlDoc = new XDocument();
				XmlDoc.Add(new XElement("root", new XElement("note")));
				XmlDoc.Save(NotePath);
			}

			//Prendo il file delle note di default
			var xDefaultNotes = XDocument.Load(deafult);
			// Default notes with empty text are ignored and the rest are processed in page order;
			// a non-numeric pagina makes int.Parse throw.
			var defaultNotes = xDefaultNotes.Descendants("nota")
				.Where(b => b.Value != "")
				.OrderBy(b => int.Parse(b.Attribute("pagina").Value));
			foreach (var n in defaultNotes)
            {
				string notaID = XMLUtils.GetStringValue(n.Attribute("id"));
				string pagina = XMLUtils.GetStringValue(n.Attribute("pagina"));
				// An existing note counts as the same one when both id and pagina match, so a
				// default note on page 3 does not match a note with that id on page 4.
				var xNote = XmlDoc.Descendants("nota").Where(b => b.Attribute("id").Value == notaID && b.Attribute("pagina").Value == pagina);
				if (xNote.Count() == 0)
				{
					XElement newNote = new XElement("nota");
					newNote.Add(new XAttribute("idDocumento", XMLUtils.GetStringValue(n.Attribute("idDocumento"))));
					newNote.Add(new XAttribute("idPubblicazione", XMLUtils.GetStringValue(n.Attribute("idPubblicazione"))));
					newNote.Add(new XAttribute("id", XMLUtils.GetStringValue(n.Attribute("id"))));
					newNote.Add(new XAttribute("rifNota", XMLUtils.GetStringValue(n.Attribute("rifNota"))));
					newNote.Add(new XAttribute("codiceProdotto", XMLUtils.GetStringValue(n.Attribute("codiceProdotto"))));
					newNote.Add(new XAttribute("pagina", XMLUtils.GetStringValue(n.Attribute("pagina"))));
					// Copied notes get no user attribute, so a later merge may still overwrite
					// their text.
					newNote.Add(new XAttribute("inline", XMLUtils.GetBoolValue(n.Attribute("inline"))));
					newNote.Add(new XAttribute("paginaAssoluto", XMLUtils.GetStringValue(n.Attribute("paginaAssoluto"))));
					newNote.Value = n.Value;
					XmlDoc.Descendants("note").First().Add(newNote);
				}
                else
                {
					var note = xNote.First();
					// Existing notes keep their text when their user attribute reads as true, as
					// set by EditNota; otherwise the default text replaces it.
					if (!XMLUtils.GetBoolValue(note.Attribute("user")))
						note.Value = n.Value;
				}
				// The file is saved after each default note, not once at the end.
				XmlDoc.Save(NotePath);
			}
		}
		
		public bool NotaIsInline(NotaUtente nota, Documento doc)
		{
			// Pages are 1-based, so page N maps to Articoli[N - 1].
			if (nota.Pagina < 1 || nota.Pagina > doc.Articoli.Count)
				return false;

			var pagina = doc.Articoli[nota.Pagina - 1];
			var documentElements = pagina.GetElements();
			// Finds the NotaUtente with the same ID among the page's elements; the note's Inline
			// flag comes from that element, not from the passed nota.
			var xNote = documentElements.Where(n => n is NotaUtente).Select(n => n as NotaUtente).Where(nn => nn.ID == nota.ID);
			if (xNote.Count() == 0)
				return false;
			
			var noteNota = (xNote.First());
			return noteNota.Inline;
		}
		
		
	}
}
