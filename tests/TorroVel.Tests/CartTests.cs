/*
 * Tests of the cart and order managers. Each runs in fresh TestHost folders and under the Italian
 * culture, so any number written or read with the current culture's "," would break the totals and
 * dates checked here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using TorroVel;
using Xunit;

namespace TorroVel.Tests
{
    public class CartTests
    {
        private static Prodotto Prod(string id, string nome, float prezzo, int quantita) => new Prodotto { Id = id, Nome = nome, Prezzo = prezzo, Quantita = quantita };

        /// <summary>
        /// Runs the action under a culture whose decimal separator is ",".
        /// </summary>
        private static void InItalian(Action action)
        {
            // Restored in finally so the culture does not leak into later tests on the same
            // thread.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("it-IT");
            // Guards the premise: if the culture data gave "." the test would prove nothing.
            Assert.Equal(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CartAddsQuantitiesSortsTotalsAndClears()
        {
            TestHost.NewFolders();
            InItalian(() =>
            {
                var cart = new CarrelloManager();
                cart.AddProdotto(Prod("p2", "Zaino", 4.50f, 2));
                cart.AddProdotto(Prod("p1", "Astuccio", 3f, 1));
                // Same id p2: the quantities add up to 5, while the first name and the price 4.5
                // stay.
                cart.AddProdotto(Prod("p2", "Altro nome", 99f, 3));

                // Listed by name, not in the order added.
                Assert.Equal(new[] { "Astuccio", "Zaino" }, cart.GetProdotti().Select(p => p.Nome));
                var zaino = cart.GetProdotto("p2");
                Assert.Equal((5, 4.5f), (zaino.Quantita, zaino.Prezzo));
                Assert.Null(cart.GetProdotto("p9"));
                // 1 × 3 + 5 × 4.5 = 25.5.
                Assert.Equal(25.5, cart.GetTotal(), 3);

                cart.SetQuantita(zaino, 1);
                // 3 + 1 × 4.5 = 7.5.
                Assert.Equal(7.5, cart.GetTotal(), 3);
                Assert.True(cart.DeleteProdotto(zaino));
                Assert.False(cart.DeleteProdotto(zaino));
                cart.Clear();
                // A new manager also starts empty, so Clear reaches what a new instance loads.
                Assert.Empty(new CarrelloManager().GetProdotti());
                // Read as dd-MM-yyyy: 5 March, not 3 May.
                Assert.Equal(new DateTime(2024, 3, 5), new Carrello(new XElement("carrello", new XAttribute("data", "05-03-2024"))).Data);
            });
        }

        [Fact]
        public void OrdersGetIdsSortByDateThenIdAndBuildTheirMail()
        {
            TestHost.NewFolders();
            TestHost.Preferences.CartUserName = "Ada";
            TestHost.Preferences.CartUserId = "U7";
            InItalian(() =>
            {
                var orders = new OrdiniManager();
                var products = new List<Prodotto> { Prod("p1", "Penna", 1.5f, 2), Prod("p2", "Carta", 4f, 1) };
                // Ids start at 1 and go up by one.
                Assert.Equal(new[] { 1, 2, 3 }, new[] { "a", "b", "c" }.Select(t => orders.AddOrdine(t, products).Id));
                orders.AddOrdine(new Ordine { Id = 9, Titolo = "vecchio", Data = new DateTime(2020, 3, 5), Prodotti = products });

                var list = orders.GetOrdini();
                // The three new orders come first, highest id first, and the 2020 order comes
                // last.
                Assert.Equal(new[] { 3, 2, 1, 9 }, list.Select(o => o.Id));
                Assert.Equal(new DateTime(2020, 3, 5), list.Last().Data);
                // One above the highest id, 9.
                Assert.Equal(10, orders.GetNewId());
                Assert.True(orders.DeleteOrdine(9));
                Assert.False(orders.DeleteOrdine(9));
                Assert.Null(orders.GetOrdineByTitle("vecchio"));

                var order = orders.GetOrdineByTitle("b");
                // 2 × 1.5 + 1 × 4 = 7.
                Assert.Equal(7f, order.Totale);
                string mail = order.MailBody;
                // The name and identifier come from the preferences set above.
                Assert.Contains("Nome: Ada", mail);
                Assert.Contains("Identificativo: U7", mail);
                Assert.Contains("<td>p2</td><td>Carta</td><td>1</td>", mail);
            });
        }
    }
}
