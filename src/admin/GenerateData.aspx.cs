/*
 * Fills the database with random test activity: stock receptions, sales and new customers. A GET
 * with NbDays, NbSales and NbReceiveStock in the query string walks from NbDays days ago up to
 * today. For each day it saves the requested number of receptions and then sales, at sorted random
 * times. The three buttons instead create one reception, sale or customer at a random time today.
 * Products, points of sale and customers are loaded once per page instance into fields that all
 * generators share with one Random. Sales are built as internet orders and converted into
 * transactions before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pos.Shared;
using Oblelor;
using Oblelor.Database;
using System.Data.SqlClient;

namespace WebSite.Admin
{
    public partial class GenerateData : AdminPage
    {
        /// <summary>
        /// Every reception and sale picks one of these at random, so the list must not be empty or
        /// indexing throws.
        /// </summary>
        private readonly List<PointOfSale> _allPos;
        /// <summary>
        /// Loaded once in the constructor; customers created later in the same request are not
        /// added to it.
        /// </summary>
        private readonly IReadOnlyList<Customer> _customers;
        /// <summary>
        /// Shared by every generator, so a whole run draws from one random sequence.
        /// </summary>
        private readonly Random _rnd = new Random();
        /// <summary>
        /// Active products only, loaded when the page instance is built; both generators draw from
        /// it and need it non-empty.
        /// </summary>
        private readonly List<Product> _products = Product.FindAll().Where(p => p.Active).ToList();
        /// <summary>
        /// Each generated sale is paid in full with one of these methods.
        /// </summary>
        private readonly PaymentMethod[] _paymentMethods = {
                                      PaymentMethod.Cash,
                                      PaymentMethod.CreditCardVisa,
                                      PaymentMethod.Debit,
                                      PaymentMethod.GiftCard};

        /// <summary>
        /// Allowed first letters of a generated postal code.
        /// </summary>
        private readonly char[] _postalCodeStart = { 'H', 'G', 'J' };
        private readonly string[] _phonePrefix = { "514", "450", "819", "418", "438" };
        /// <summary>
        /// Digit characters used for both postal codes and phone numbers.
        /// </summary>
        private readonly char[] _number = { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };
        private readonly string[] _cities = { "Montreal", "Québec", "Laval", "Gatineau", "Longueuil", "Sherbrooke", "Saguenay", "Lévis", "Trois-rivières", "Terrebonne",
			"Saint-jean-sur-richelieu", "Repentigny", "Brossard", "Drummondville", "Saint-jérôme", "Granby", "Blainville", "Saint-hyacinthe",
			"Shawinigan", "Dollard-des-ormeaux", "Rimouski", "Châteauguay", "Saint-eustache", "Victoriaville", "Mascouche", "Mirabel", "Rouyn-noranda",
			"Boucherville", "Salaberry-de-valleyfield", "Sorel-tracy", "Vaudreuil-dorion", "Côte saint-luc", "Val-d'or", "Saint-georges", "Alma", "Pointe-claire",
			"Sainte-julie", "Boisbriand", "Saint-bruno-de-montarville", "Sainte-thérèse", "Thetford mines", "Sept-îles", "Chambly", "Magog", "Saint-constant",
			"La prairie", "Baie-comeau", "Saint-lambert", "Kirkland", "Varennes", "Beloeil", "L'assomption", "Westmount", "Candiac", "Joliette" };
        private readonly string[] _lastname = { "Tremblay", "Gagnon", "Roy", "Côté", "Bouchard", "Gauthier", "Morin", "Lavoie", "Fortin", "Gagné", "Ouellet", "Pelletier",
			"Bélanger", "Lévesque", "Bergeron", "Leblanc", "Paquette", "Girard", "Simard", "Boucher", "Caron", "Beaulieu", "Cloutier", "Dubé", "Poirier", "Fournier",
			"Lapointe", "Leclerc", "Lefebvre", "Poulin", "Thibault", "St-pierre", "Nadeau", "Martin", "Landry", "Martel", "Bédard", "Grenier", "Lessard", "Bernier",
			"Richard", "Michaud", "Hébert", "Desjardins", "Couture", "Turcotte", "Lachance", "Parent", "Blais", "Gosselin", "Savard", "Proulx", "Beaudoin", "Demers",
			"Perreault", "Boudreau", "Lemieux", "Cyr", "Perron", "Dufour", "Dion", "Mercier", "Bolduc", "Bérubé", "Boisvert", "Langlois", "Ménard", "Therrien", "Plante",
			"Bilodeau", "Blanchette", "Dubois", "Champagne", "Paradis", "Fortier", "Arsenault", "Dupuis", "Gaudreault", "Hamel", "Houle", "Villeneuve", "Rousseau",
			"Gravel", "Thériault", "Lemay", "Robert", "Allard", "Deschênes", "Giroux", "Guay", "Leduc", "Boivin", "Charbonneau", "Lambert", "Raymond", "Vachon",
			"Gilbert", "Audet", "Jean", "Larouche" };
        private readonly string[] _firstname = { "Emma", "Lea", "Olivia", "Florence", "Alice", "Zoe", "Rosalie", "Juliette", "Camille", "Mia", "Laurence", "Charlie",
			"Jade", "Alicia", "Anais", "Victoria", "Maelie", "Beatrice", "Eva", "Chloe", "Maeva", "Noemie", "Sarah", "Charlotte", "Annabelle", "Gabrielle", "Sofia",
			"Coralie", "Elodie", "Eve", "Megane", "Emy", "Elizabeth", "Maika", "Rose", "Alexia", "Emilie", "Leonie", "Raphaelle", "Aurelie", "Laurie", "Clara", "Jasmine",
			"Marianne", "Megan", "Amelia", "Delphine", "Melodie", "Sophia", "Maya", "William", "Nathan", "Olivier", "Alexis", "Samuel", "Gabriel", "Thomas", "Jacob",
			"Felix", "Raphael", "Antoine", "Liam", "Noah", "Benjamin", "Xavier", "Emile", "Mathis", "Adam", "Justin", "Zachary", "Charles", "Lucas", "Alexandre", "Logan",
			"Loic", "Edouard", "Zack", "Nicolas", "Theo", "Leo", "Anthony", "Etienne", "Victor", "Elliot", "Tristan", "Jeremy", "Vincent", "Jayden", "Louis", "Maxime",
			"Malik", "Ethan", "Philippe", "Arthur", "Simon", "James", "Zackary", "Arnaud", "Dylan", "David" };

        public GenerateData()
        {
            // Keeps only points of sale whose IdStore belongs to an active store.
            _allPos = PointOfSale.Find().Where(s => Db.Stores.ActiveStores.Select(store => store.Id).Contains(s.IdStore)).ToList();
            _customers = Db.Customers.Find();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Button postbacks skip the bulk run, so a click creates only its single record.
            if (IsPostBack)
                return;
            int nbReceiveStock = Util.StrToInt(Request.QueryString["NbReceiveStock"], 0);
            int nbDays = Util.StrToInt(Request.QueryString["NbDays"], 0);
            int nbSales = Util.StrToInt(Request.QueryString["NbSales"], 0);
            List<DateTime> dates = new List<DateTime>();

            // Runs nbDays+1 times and ends with today: NbDays=2 covers the day before yesterday,
            // yesterday and today. With NbDays 0 only today runs, and with both counts 0 nothing
            // is saved.
            for (int i = -nbDays; i <= 0; i++)
            {
                DateTime currentDay = DateTime.Today.AddDays(i);

                dates.Clear();
                for (int count = 0; count < nbReceiveStock; count++)
                {
                    dates.Add(RandomTime(currentDay));
                }
                // Sorting the random times saves the day's receptions, and below them its sales,
                // in chronological order.
                dates.Sort();

                foreach (var onedate in dates)
                {
                    GenerateOneReceiveStock(onedate);
                }


                dates.Clear();
                for (int count = 0; count < nbSales; count++)
                {
                    dates.Add(RandomTime(currentDay));
                }
                dates.Sort();

                foreach (var onedate in dates)
                {
                    GenerateOneSale(onedate);
                }

                // One summary message is added per day, even when the counts are zero.
                UserMessage.AddMessage(MsgCategory.INFO, string.Format("{0} vente. {1} restock.", nbSales, nbReceiveStock), "Ajout de facture");
            }

            // Only for runs longer than one day, SalesStats rows dated after the start date are
            // deleted; with NbDays=7 that is every row later than seven days before now.
            if (nbDays > 1)
            {
                string sql = "delete from SalesStats where date > '";
                sql += DateTime.Now.AddDays(-nbDays).ToString("yyyy-MM-dd") + "'";
                Sql.ExectSql(sql, null, 30);
            }
        }
        /// <summary>
        /// Returns a moment between 09:00:01 and 16:59:59 of the given day, or of today when null.
        /// That is 9 hours plus 1 to 28799 seconds, since Next excludes its upper bound.
        /// </summary>
        private DateTime RandomTime(DateTime? date = null)
        {
            if (date == null)
                date = DateTime.Today;
            var result = date.Value.AddHours(9);
            return result.AddSeconds(_rnd.Next(1, 28800));
        }

        protected void cmdReceiveStock_Click(object sender, EventArgs e)
        {
            GenerateOneReceiveStock();
        }

        /// <summary>
        /// Builds a Receive_Stock transaction for one random point of sale with 10 to 19 lines.
        /// Each line draws products until one is Normal, active, priced and has at most 10 on hand
        /// in that store. Six draws are checked, and the seventh gives up, which stops adding lines
        /// altogether. A transaction with no lines is not saved.
        /// </summary>
        private void GenerateOneReceiveStock(DateTime? date = null)
        {
            if (date == null)
                date = RandomTime();

            var transaction = new Transaction();
            transaction.Type = TransactionType.Receive_Stock;
            var pos = _allPos[_rnd.Next(_allPos.Count)];

            var nbProducts = _rnd.Next(10, 20);
            for (int i = 0; i < nbProducts; i++)
            {
                Product prod;
                ProductInventory stock;
                int tryCount = 0;
                bool gaveUp = false;
                while (true)
                {
                    prod = _products[_rnd.Next(_products.Count)];
                    stock = prod.GetInventoryForStore(pos.IdStore);
                    if (tryCount++ > 5)
                    {
                        gaveUp = true;
                        break;
                    }

                    if (prod.Type != ProductType.Normal)
                        continue;
                    if (!prod.Active)
                        continue;
                    if (prod.Price == 0)
                        continue;
                    if (stock.Qty > 10)
                        continue;
                    break;
                }
                if (gaveUp)
                    break;
                // The quantity is negated, giving -29 to -1 per line.
                transaction.AddLine(prod, -_rnd.Next(1, 30));
            }

            if (transaction.Lines == null || transaction.Lines.Count == 0)
                return;

            transaction.IdPOS = pos.Id;
            transaction.IdStore = pos.IdStore;
            transaction.DateCreated = date.Value;
            transaction.Save();
            WebSite.UserMessage.AddMessage(WebSite.MsgCategory.INFO,
                string.Format("Généré reception #{0} avec {1} produits", transaction.Id, transaction.NbItems));
        }

        protected void cmdGenerateSale_Click(object sender, EventArgs e)
        {
            GenerateOneSale();
        }

        /// <summary>
        /// Builds a random internet order for one point of sale, turns it into a transaction dated
        /// at the given time and saves it.
        /// </summary>
        private void GenerateOneSale(DateTime? date = null)
        {
            if (date == null)
                date = RandomTime();

            var order = new InternetOrder();

            // About 1 sale in 100 goes to a freshly created customer; the rest reuse a random
            // existing one, which needs _customers non-empty.
            if (_rnd.NextDouble() < 0.01)
            {
                order.IdCustomer = CreateNewCustomer().Id;
            }
            else
            {
                order.IdCustomer = _customers[_rnd.Next(_customers.Count)].Id;
            }

            // The item count starts at 1 and grows by one each time a 70% chance succeeds. That
            // gives a single item 30% of the time and about 3.3 items on average.
            int nbItems = 1;
            while (_rnd.NextDouble() < .7)
                nbItems++;

            // The point of sale is chosen first so the stock checks below use its store.
            var pos = _allPos[_rnd.Next(_allPos.Count)];
            for (int i = 0; i < nbItems; ++i)
            {
                Product prod;
                ProductInventory stock;
                int tryCount = 0;
                bool gaveUp = false;
                while (true)
                {
                    prod = _products[_rnd.Next(_products.Count)];
                    stock = prod.GetInventoryForStore(pos.IdStore);
                    // Up to 100001 draws per item. A product qualifies when it is visible online,
                    // priced above zero, in stock at this store unless it is a Service, and not
                    // already in the order. Giving up stops adding items.
                    if (tryCount++ > 100000)
                    {
                        gaveUp = true;
                        break;
                    }
                    if (!prod.CanBeViewOnline)
                        continue;
                    if (prod.Price <= 0)
                        continue;
                    if (prod.Type != ProductType.Service && stock.InStock < 1)
                        continue;
                    if (order.Lines.Any(l => l.IdProduct == prod.Id))
                        continue;
                    break;
                }
                if (gaveUp)
                    break;

                int qty = 1;
                // Only Normal products grow qty, each step continuing with a 40% chance while
                // stock exceeds qty, so qty never passes InStock. The added quantity is then drawn
                // from 1 to qty inclusive.
                while (prod.Type == ProductType.Normal && _rnd.NextDouble() < .4 && stock.InStock > qty)
                    qty++;

                order.AddItem(prod, _rnd.Next(1, qty + 1));
            }

            if (order.Lines.Count == 0)
                return;

            // Delivery is a random enum value from 1 to 6, cast directly.
            order.Delivery = (DeliveryOption)(_rnd.Next(1, 7));
            // Recalculate runs before payments so Total is current when the whole amount goes to
            // the chosen method.
            order.Recalculate();
            order.Payments.Set(_paymentMethods[_rnd.Next(_paymentMethods.Length)], order.Total);
            var total = order.Payments.Get(PaymentMethod.Cash);
            if (total > 0)
            {
                // When cash was chosen, the total is rounded down to a multiple of 0.05. For
                // 12.37, 1237 % 5 = 2, so 0.02 goes to Rounding and cash becomes 12.35; other
                // methods keep the exact total.
                decimal change = total * 100 % 5;
                if (change != 0)
                {
                    change /= 100;
                    order.Payments.Set(PaymentMethod.Rounding, change);
                    order.Payments.Add(PaymentMethod.Cash, -change);
                }
            }

            // The order is converted to a transaction so it is saved with the chosen point of
            // sale, store and time.
            var transac = order.ToTransaction();
            transac.IdPOS = pos.Id;
            transac.IdStore = pos.IdStore;
            transac.DateCreated = date.Value;
            transac.Save();
            WebSite.UserMessage.AddMessage(WebSite.MsgCategory.INFO,
                string.Format("Généré vente #{0} avec {1} produits", transac.Id, transac.NbItems));
        }

        protected void cmdGenerateCustomer_Click(object sender, EventArgs e)
        {
            CreateNewCustomer();
        }

        /// <summary>
        /// Creates and saves a random customer in the default province; GenerateOneSale reads its
        /// Id after the save.
        /// </summary>
        private Customer CreateNewCustomer()
        {
            var customer = new Customer
            {
                FirstName = _firstname[_rnd.Next(_firstname.Length)],
                LastName = _lastname[_rnd.Next(_lastname.Length)],
                Phone = RandomPhoneNumber(),
            };
            do
            {
                // The email joins a prefix of the first name and a prefix of the last name, each 1
                // to length-1 characters long (Emma and Roy can give Em and R), then applies
                // StripAccent. A new pair is drawn while the email is already taken.
                customer.Email = (customer.FirstName.Substring(0, _rnd.Next(1, customer.FirstName.Length)) + customer.LastName.Substring(0, _rnd.Next(1, customer.LastName.Length)) + "@example.com").StripAccent();
            } while (Db.Customers.GetByEmail(customer.Email) != null);
            // The street number runs from 1 to 999, and a random last name serves as the street.
            customer.Address1 = _rnd.Next(1, 1000) + " rue " + _lastname[_rnd.Next(_lastname.Length)];
            customer.City = _cities[_rnd.Next(_cities.Length)];
            customer.Province = Customer.DefaultProvince;
            customer.ProvinceCode = Customer.DefaultProvinceCode;
            customer.PostalCode = RandomPostalCode();
            customer.Save();
            return customer;
        }

        /// <summary>
        /// Builds a code of the form letter-digit-letter, space, digit-letter-digit, whose first
        /// letter is H, G or J, such as H2X 3B7.
        /// </summary>
        private string RandomPostalCode()
        {
            var builder = new StringBuilder();
            builder.Append(_postalCodeStart[_rnd.Next(_postalCodeStart.Length)]);
            builder.Append(_number[_rnd.Next(_number.Length)]);
            builder.Append(GetLetter());
            builder.Append(' ');
            builder.Append(_number[_rnd.Next(_number.Length)]);
            builder.Append(GetLetter());
            builder.Append(_number[_rnd.Next(_number.Length)]);
            return builder.ToString();
        }

        private char GetLetter()
        {
            int number = _rnd.Next(0, 26);
            // 65 is 'A', so offsets 0 to 25 give an upper-case letter from A to Z.
            return (char)(65 + number);
        }

        /// <summary>
        /// A three-digit prefix plus seven random digits makes ten digits before
        /// PhoneNumberFormatting.
        /// </summary>
        private string RandomPhoneNumber()
        {
            var builder = new StringBuilder();
            builder.Append(_phonePrefix[_rnd.Next(_phonePrefix.Length)]);
            for (int i = 0; i < 7; i++)
                builder.Append(_number[_rnd.Next(_number.Length)]);
            return builder.ToString().PhoneNumberFormatting();
        }
    }
}
