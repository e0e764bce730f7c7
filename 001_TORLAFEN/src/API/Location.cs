/*
 * Models a place as a two-letter country code plus an optional subdivision code, and exposes a
 * fixed catalogue of such places as static properties. The constructor is private, so callers get
 * values only through these properties. Whole countries are top-level properties, and the Canadian
 * and US subdivisions sit in the two nested classes. Every property read builds a new object.
 * Identity rests entirely on the text that ToString produces, and both Equals and GetHashCode go
 * through that text. No member changes an instance after construction, so instances can be shared,
 * compared and used as hash keys.
 */
namespace TORLAFEN.API
{
	/// <summary>
	/// Two instances count as the same location when their rendered strings match, not when they
	/// are the same reference. Both fields are readonly and are set only in the constructor, so an
	/// instance's identity string cannot change once it has been built.
	/// </summary>
	public class Location
	{
		/// <summary>
		/// Two-letter uppercase country code. Every property in this class passes a non-null
		/// literal here, so ToString always starts with a code.
		/// </summary>
		readonly string _country;

		/// <summary>
		/// Subdivision code within the country, or null for a whole country. Only the properties of
		/// the nested Canada and UnitedStatesOfAmerica classes pass a non-null value.
		/// </summary>
		readonly string _subdivision;

		/// <summary>
		/// Private, so only code inside Location, including its nested classes, can build an
		/// instance, and the reachable values are exactly the properties below. Neither argument is
		/// checked, and every call site passes literals.
		/// </summary>
		Location (string country, string subdivision)
		{
			_country = country;
			_subdivision = subdivision;
		}

		/// <summary>
		/// Produces the identity string that Equals and GetHashCode rely on. A country alone gives
		/// just its code, for example Andorra gives "AD". A subdivision is appended after a comma,
		/// for example Canada.Alberta gives "CA,AB". None of the codes contain a comma, so two
		/// different code pairs always render differently.
		/// </summary>
		public override string ToString ()
		{
			// IsNullOrEmpty treats null and the empty string alike. A country built with either
			// would render as the bare code and compare equal, and the catalogue always passes
			// null.
			return _country + (string.IsNullOrEmpty (_subdivision) ? string.Empty : "," + _subdivision);
		}

		/// <summary>
		/// Compare locations with Equals, not ==. The class does not overload ==, so == compares
		/// references, and since each property read returns a new object, Location.Andorra ==
		/// Location.Andorra is false.
		/// </summary>
		public override bool Equals (object obj)
		{
			// The is test rejects null and any non-Location argument before ToString is called on
			// obj, so Equals(null) returns false instead of throwing. A plain string never
			// matches: Canada.Alberta.Equals("CA,AB") is false even though the text agrees. The
			// string comparison is ordinal and case-sensitive.
			return obj is Location && obj.ToString () == ToString ();
		}

		/// <summary>
		/// Hashes the same string that Equals compares, which keeps the two consistent. Equal
		/// locations always give equal hash codes, so instances work as Dictionary or HashSet keys
		/// even though each property read is a distinct object.
		/// </summary>
		public override int GetHashCode ()
		{
			return ToString ().GetHashCode ();
		}

		/// <summary>
		/// Each getter allocates a fresh instance and caches nothing.
		/// Location.Andorra.Equals(Location.Andorra) is true because both render "AD", while a
		/// reference comparison of the two reads is false.
		/// </summary>
		public static Location Andorra {
			get { return new Location ("AD", null); }
		}

		public static Location UnitedArabEmirates {
			get { return new Location ("AE", null); }
		}

		public static Location Afghanistan {
			get { return new Location ("AF", null); }
		}

		public static Location AntiguaAndBarbuda {
			get { return new Location ("AG", null); }
		}

		public static Location Anguilla {
			get { return new Location ("AI", null); }
		}

		public static Location Albania {
			get { return new Location ("AL", null); }
		}

		public static Location Armenia {
			get { return new Location ("AM", null); }
		}

		public static Location NetherlandsAntilles {
			get { return new Location ("AN", null); }
		}

		public static Location Angola {
			get { return new Location ("AO", null); }
		}

		public static Location Antarctica {
			get { return new Location ("AQ", null); }
		}

		public static Location Argentina {
			get { return new Location ("AR", null); }
		}

		public static Location AmericanSamoa {
			get { return new Location ("AS", null); }
		}

		public static Location Austria {
			get { return new Location ("AT", null); }
		}

		public static Location Australia {
			get { return new Location ("AU", null); }
		}

		public static Location Aruba {
			get { return new Location ("AW", null); }
		}

		public static Location AlandIslands {
			get { return new Location ("AX", null); }
		}

		public static Location Azerbaijan {
			get { return new Location ("AZ", null); }
		}

		public static Location BosniaAndHerzegovina {
			get { return new Location ("BA", null); }
		}

		public static Location Barbados {
			get { return new Location ("BB", null); }
		}

		public static Location Bangladesh {
			get { return new Location ("BD", null); }
		}

		public static Location Belgium {
			get { return new Location ("BE", null); }
		}

		public static Location BurkinaFaso {
			get { return new Location ("BF", null); }
		}

		public static Location Bulgaria {
			get { return new Location ("BG", null); }
		}

		public static Location Bahrain {
			get { return new Location ("BH", null); }
		}

		public static Location Burundi {
			get { return new Location ("BI", null); }
		}

		public static Location Benin {
			get { return new Location ("BJ", null); }
		}

		public static Location SaintBarthelemy {
			get { return new Location ("BL", null); }
		}

		public static Location Bermuda {
			get { return new Location ("BM", null); }
		}

		public static Location BruneiDarussalam {
			get { return new Location ("BN", null); }
		}

		public static Location Bolivia {
			get { return new Location ("BO", null); }
		}

		public static Location BonaireSintEustatiusAndSaba {
			get { return new Location ("BQ", null); }
		}

		public static Location Brazil {
			get { return new Location ("BR", null); }
		}

		public static Location Bahamas {
			get { return new Location ("BS", null); }
		}

		public static Location Bhutan {
			get { return new Location ("BT", null); }
		}

		public static Location BouvetIsland {
			get { return new Location ("BV", null); }
		}

		public static Location Botswana {
			get { return new Location ("BW", null); }
		}

		public static Location Belarus {
			get { return new Location ("BY", null); }
		}

		public static Location Belize {
			get { return new Location ("BZ", null); }
		}

		public static Location CocosIslands {
			get { return new Location ("CC", null); }
		}

		public static Location DemocraticRepublicOfTheCongo {
			get { return new Location ("CD", null); }
		}

		public static Location CentralAfricanRepublic {
			get { return new Location ("CF", null); }
		}

		public static Location Congo {
			get { return new Location ("CG", null); }
		}

		public static Location Switzerland {
			get { return new Location ("CH", null); }
		}

		public static Location CoteDIvoire {
			get { return new Location ("CI", null); }
		}

		public static Location CookIslands {
			get { return new Location ("CK", null); }
		}

		public static Location Chile {
			get { return new Location ("CL", null); }
		}

		public static Location Cameroon {
			get { return new Location ("CM", null); }
		}

		/// <summary>
		/// Top-level properties carry no subdivision, so China renders as the bare "CN". No nested
		/// class produces a value starting with "CN,", so nothing else can equal it.
		/// </summary>
		public static Location China {
			get { return new Location ("CN", null); }
		}

		public static Location Colombia {
			get { return new Location ("CO", null); }
		}

		public static Location CostaRica {
			get { return new Location ("CR", null); }
		}

		public static Location ChannelIslands {
			get { return new Location ("CS", null); }
		}

		public static Location Cuba {
			get { return new Location ("CU", null); }
		}

		public static Location CaboVerde {
			get { return new Location ("CV", null); }
		}

		public static Location Curacao {
			get { return new Location ("CW", null); }
		}

		public static Location ChristmasIsland {
			get { return new Location ("CX", null); }
		}

		public static Location Cyprus {
			get { return new Location ("CY", null); }
		}

		public static Location CzechRepublic {
			get { return new Location ("CZ", null); }
		}

		/// <summary>
		/// A country code can match a subdivision code used under another country without a clash.
		/// Germany renders "DE" while UnitedStatesOfAmerica.Delaware renders "US,DE", so the two
		/// never compare equal.
		/// </summary>
		public static Location Germany {
			get { return new Location ("DE", null); }
		}

		public static Location Djibouti {
			get { return new Location ("DJ", null); }
		}

		public static Location Denmark {
			get { return new Location ("DK", null); }
		}

		public static Location Dominica {
			get { return new Location ("DM", null); }
		}

		public static Location DominicanRepublic {
			get { return new Location ("DO", null); }
		}

		public static Location Algeria {
			get { return new Location ("DZ", null); }
		}

		public static Location Ecuador {
			get { return new Location ("EC", null); }
		}

		public static Location Estonia {
			get { return new Location ("EE", null); }
		}

		public static Location Egypt {
			get { return new Location ("EG", null); }
		}

		public static Location WesternSahara {
			get { return new Location ("EH", null); }
		}

		public static Location Eritrea {
			get { return new Location ("ER", null); }
		}

		public static Location Spain {
			get { return new Location ("ES", null); }
		}

		public static Location Ethiopia {
			get { return new Location ("ET", null); }
		}

		public static Location Finland {
			get { return new Location ("FI", null); }
		}

		public static Location Fiji {
			get { return new Location ("FJ", null); }
		}

		public static Location FalklandIslands {
			get { return new Location ("FK", null); }
		}

		public static Location FederatedStatesOfMicronesia {
			get { return new Location ("FM", null); }
		}

		public static Location FaroeIslands {
			get { return new Location ("FO", null); }
		}

		public static Location France {
			get { return new Location ("FR", null); }
		}

		/// <summary>
		/// Gabon renders "GA", while UnitedStatesOfAmerica.Georgia renders "US,GA". The comma and
		/// country prefix keep them apart in both Equals and GetHashCode.
		/// </summary>
		public static Location Gabon {
			get { return new Location ("GA", null); }
		}

		public static Location UnitedKingdomOfGreatBritainAndNorthernIreland {
			get { return new Location ("GB", null); }
		}

		public static Location Grenada {
			get { return new Location ("GD", null); }
		}

		/// <summary>
		/// This country Georgia renders "GE". The state with the same property name lives in
		/// UnitedStatesOfAmerica and renders "US,GA", so the two are distinct values. Code inside
		/// that nested class that writes an unqualified Georgia gets the state, because C# name
		/// lookup finds the innermost member first.
		/// </summary>
		public static Location Georgia {
			get { return new Location ("GE", null); }
		}

		public static Location FrenchGuiana {
			get { return new Location ("GF", null); }
		}

		public static Location Guernsey {
			get { return new Location ("GG", null); }
		}

		public static Location Ghana {
			get { return new Location ("GH", null); }
		}

		public static Location Gibraltar {
			get { return new Location ("GI", null); }
		}

		public static Location Greenland {
			get { return new Location ("GL", null); }
		}

		public static Location Gambia {
			get { return new Location ("GM", null); }
		}

		public static Location Guinea {
			get { return new Location ("GN", null); }
		}

		public static Location Guadeloupe {
			get { return new Location ("GP", null); }
		}

		public static Location EquatorialGuinea {
			get { return new Location ("GQ", null); }
		}

		public static Location Greece {
			get { return new Location ("GR", null); }
		}

		public static Location SouthGeorgiaAndTheSouthSandwichIslands {
			get { return new Location ("GS", null); }
		}

		public static Location Guatemala {
			get { return new Location ("GT", null); }
		}

		public static Location Guam {
			get { return new Location ("GU", null); }
		}

		public static Location GuineaBissau {
			get { return new Location ("GW", null); }
		}

		public static Location Guyana {
			get { return new Location ("GY", null); }
		}

		public static Location HongKong {
			get { return new Location ("HK", null); }
		}

		public static Location HeardIslandAndMcDonaldIslands {
			get { return new Location ("HM", null); }
		}

		public static Location Honduras {
			get { return new Location ("HN", null); }
		}

		public static Location Croatia {
			get { return new Location ("HR", null); }
		}

		public static Location Haiti {
			get { return new Location ("HT", null); }
		}

		public static Location Hungary {
			get { return new Location ("HU", null); }
		}

		/// <summary>
		/// Indonesia renders "ID", and UnitedStatesOfAmerica.Idaho renders "US,ID". Equal
		/// subdivision text under a different country never makes two values equal.
		/// </summary>
		public static Location Indonesia {
			get { return new Location ("ID", null); }
		}

		public static Location Ireland {
			get { return new Location ("IE", null); }
		}

		public static Location Israel {
			get { return new Location ("IL", null); }
		}

		public static Location IsleOfMan {
			get { return new Location ("IM", null); }
		}

		/// <summary>
		/// India renders "IN", while UnitedStatesOfAmerica.Indiana renders "US,IN", so the two are
		/// separate hash keys.
		/// </summary>
		public static Location India {
			get { return new Location ("IN", null); }
		}

		public static Location BritishIndianOceanTerritory {
			get { return new Location ("IO", null); }
		}

		public static Location Iraq {
			get { return new Location ("IQ", null); }
		}

		public static Location Iran {
			get { return new Location ("IR", null); }
		}

		public static Location Iceland {
			get { return new Location ("IS", null); }
		}

		public static Location Italy {
			get { return new Location ("IT", null); }
		}

		public static Location Jersey {
			get { return new Location ("JE", null); }
		}

		public static Location Jamaica {
			get { return new Location ("JM", null); }
		}

		public static Location Jordan {
			get { return new Location ("JO", null); }
		}

		public static Location Japan {
			get { return new Location ("JP", null); }
		}

		public static Location Kenya {
			get { return new Location ("KE", null); }
		}

		public static Location Kyrgyzstan {
			get { return new Location ("KG", null); }
		}

		public static Location Cambodia {
			get { return new Location ("KH", null); }
		}

		public static Location Kiribati {
			get { return new Location ("KI", null); }
		}

		public static Location Comoros {
			get { return new Location ("KM", null); }
		}

		public static Location SaintKittsAndNevis {
			get { return new Location ("KN", null); }
		}

		public static Location DemocraticPeoplesRepublicOfKorea {
			get { return new Location ("KP", null); }
		}

		public static Location RepublicOfKorea {
			get { return new Location ("KR", null); }
		}

		public static Location Kuwait {
			get { return new Location ("KW", null); }
		}

		public static Location CaymanIslands {
			get { return new Location ("KY", null); }
		}

		public static Location Kazakhstan {
			get { return new Location ("KZ", null); }
		}

		public static Location LaoPeoplesDemocraticRepublic {
			get { return new Location ("LA", null); }
		}

		public static Location Lebanon {
			get { return new Location ("LB", null); }
		}

		public static Location SaintLucia {
			get { return new Location ("LC", null); }
		}

		public static Location Liechtenstein {
			get { return new Location ("LI", null); }
		}

		public static Location SriLanka {
			get { return new Location ("LK", null); }
		}

		public static Location Liberia {
			get { return new Location ("LR", null); }
		}

		public static Location Lesotho {
			get { return new Location ("LS", null); }
		}

		public static Location Lithuania {
			get { return new Location ("LT", null); }
		}

		public static Location Luxembourg {
			get { return new Location ("LU", null); }
		}

		public static Location Latvia {
			get { return new Location ("LV", null); }
		}

		public static Location Libya {
			get { return new Location ("LY", null); }
		}

		public static Location Morocco {
			get { return new Location ("MA", null); }
		}

		public static Location Monaco {
			get { return new Location ("MC", null); }
		}

		public static Location RepublicofMoldova {
			get { return new Location ("MD", null); }
		}

		public static Location Montenegro {
			get { return new Location ("ME", null); }
		}

		public static Location SaintMartin {
			get { return new Location ("MF", null); }
		}

		public static Location Madagascar {
			get { return new Location ("MG", null); }
		}

		public static Location MarshallIslands {
			get { return new Location ("MH", null); }
		}

		public static Location Macedonia {
			get { return new Location ("MK", null); }
		}

		public static Location Mali {
			get { return new Location ("ML", null); }
		}

		public static Location Myanmar {
			get { return new Location ("MM", null); }
		}

		public static Location Mongolia {
			get { return new Location ("MN", null); }
		}

		public static Location Macao {
			get { return new Location ("MO", null); }
		}

		public static Location NorthernMarianaIslands {
			get { return new Location ("MP", null); }
		}

		public static Location Martinique {
			get { return new Location ("MQ", null); }
		}

		public static Location Mauritania {
			get { return new Location ("MR", null); }
		}

		public static Location Montserrat {
			get { return new Location ("MS", null); }
		}

		public static Location Malta {
			get { return new Location ("MT", null); }
		}

		public static Location Mauritius {
			get { return new Location ("MU", null); }
		}

		public static Location Maldives {
			get { return new Location ("MV", null); }
		}

		public static Location Malawi {
			get { return new Location ("MW", null); }
		}

		public static Location Mexico {
			get { return new Location ("MX", null); }
		}

		public static Location Malaysia {
			get { return new Location ("MY", null); }
		}

		public static Location Mozambique {
			get { return new Location ("MZ", null); }
		}

		public static Location Namibia {
			get { return new Location ("NA", null); }
		}

		public static Location NewCaledonia {
			get { return new Location ("NC", null); }
		}

		public static Location Niger {
			get { return new Location ("NE", null); }
		}

		public static Location NorfolkIsland {
			get { return new Location ("NF", null); }
		}

		public static Location Nigeria {
			get { return new Location ("NG", null); }
		}

		public static Location NIcaragua {
			get { return new Location ("NI", null); }
		}

		/// <summary>
		/// Netherlands renders "NL", while Canada.NewfoundlandAndLabrador renders "CA,NL". The pair
		/// shows why ToString must keep the country code in front of the subdivision.
		/// </summary>
		public static Location Netherlands {
			get { return new Location ("NL", null); }
		}

		public static Location Norway {
			get { return new Location ("NO", null); }
		}

		public static Location Nepal {
			get { return new Location ("NP", null); }
		}

		public static Location Nauru {
			get { return new Location ("NR", null); }
		}

		public static Location Niue {
			get { return new Location ("NU", null); }
		}

		public static Location NewZealand {
			get { return new Location ("NZ", null); }
		}

		public static Location Oman {
			get { return new Location ("OM", null); }
		}

		public static Location Panama {
			get { return new Location ("PA", null); }
		}

		/// <summary>
		/// Peru renders "PE", while Canada.PrinceEdwardIsland renders "CA,PE".
		/// </summary>
		public static Location Peru {
			get { return new Location ("PE", null); }
		}

		public static Location FrenchPolynesia {
			get { return new Location ("PF", null); }
		}

		public static Location PapuaNewGuinea {
			get { return new Location ("PG", null); }
		}

		public static Location Philippines {
			get { return new Location ("PH", null); }
		}

		public static Location Pakistan {
			get { return new Location ("PK", null); }
		}

		public static Location Poland {
			get { return new Location ("PL", null); }
		}

		public static Location SaintPierreAndMiquelon {
			get { return new Location ("PM", null); }
		}

		public static Location Pitcairn {
			get { return new Location ("PN", null); }
		}

		public static Location PuertoRico {
			get { return new Location ("PR", null); }
		}

		public static Location StateOfPalestine {
			get { return new Location ("PS", null); }
		}

		public static Location Portugal {
			get { return new Location ("PT", null); }
		}

		public static Location Palau {
			get { return new Location ("PW", null); }
		}

		public static Location Paraguay {
			get { return new Location ("PY", null); }
		}

		public static Location Qatar {
			get { return new Location ("QA", null); }
		}

		public static Location Reunion {
			get { return new Location ("RE", null); }
		}

		public static Location Romania {
			get { return new Location ("RO", null); }
		}

		public static Location Serbia {
			get { return new Location ("RS", null); }
		}

		public static Location RussianFederation {
			get { return new Location ("RU", null); }
		}

		public static Location Rwanda {
			get { return new Location ("RW", null); }
		}

		public static Location SaudiArabia {
			get { return new Location ("SA", null); }
		}

		public static Location SolomonIslands {
			get { return new Location ("SB", null); }
		}

		public static Location Seychelles {
			get { return new Location ("SC", null); }
		}

		public static Location Sudan {
			get { return new Location ("SD", null); }
		}

		public static Location Sweden {
			get { return new Location ("SE", null); }
		}

		public static Location Singapore {
			get { return new Location ("SG", null); }
		}

		public static Location SaintHelenaAscensionAndTristanDaCunha {
			get { return new Location ("SH", null); }
		}

		public static Location Slovenia {
			get { return new Location ("SI", null); }
		}

		public static Location SvalbardAndJanMayen {
			get { return new Location ("SJ", null); }
		}

		public static Location Slovakia {
			get { return new Location ("SK", null); }
		}

		public static Location SierraLeone {
			get { return new Location ("SL", null); }
		}

		public static Location SanMarino {
			get { return new Location ("SM", null); }
		}

		public static Location Senegal {
			get { return new Location ("SN", null); }
		}

		public static Location Somalia {
			get { return new Location ("SO", null); }
		}

		public static Location Suriname {
			get { return new Location ("SR", null); }
		}

		public static Location SouthSudan {
			get { return new Location ("SS", null); }
		}

		public static Location SaoTomeAndPrincipe {
			get { return new Location ("ST", null); }
		}

		public static Location ElSalvador {
			get { return new Location ("SV", null); }
		}

		public static Location SintMaarten {
			get { return new Location ("SX", null); }
		}

		public static Location SyrianArabRepublic {
			get { return new Location ("SY", null); }
		}

		public static Location Swaziland {
			get { return new Location ("SZ", null); }
		}

		public static Location TurksAndCaicosIslands {
			get { return new Location ("TC", null); }
		}

		public static Location Chad {
			get { return new Location ("TD", null); }
		}

		public static Location FrenchSouthernTerritories {
			get { return new Location ("TF", null); }
		}

		public static Location Togo {
			get { return new Location ("TG", null); }
		}

		public static Location Thailand {
			get { return new Location ("TH", null); }
		}

		public static Location Tajikistan {
			get { return new Location ("TJ", null); }
		}

		public static Location Tokelau {
			get { return new Location ("TK", null); }
		}

		public static Location TimorLeste {
			get { return new Location ("TL", null); }
		}

		public static Location Turkmenistan {
			get { return new Location ("TM", null); }
		}

		public static Location Tunisia {
			get { return new Location ("TN", null); }
		}

		public static Location Tonga {
			get { return new Location ("TO", null); }
		}

		public static Location Turkey {
			get { return new Location ("TR", null); }
		}

		public static Location TrinidadAndTobago {
			get { return new Location ("TT", null); }
		}

		public static Location Tuvalu {
			get { return new Location ("TV", null); }
		}

		public static Location Taiwan {
			get { return new Location ("TW", null); }
		}

		public static Location Tanzania {
			get { return new Location ("TZ", null); }
		}

		public static Location Ukraine {
			get { return new Location ("UA", null); }
		}

		public static Location Uganda {
			get { return new Location ("UG", null); }
		}

		public static Location UnitedStatesMinorOutlyingIslands {
			get { return new Location ("UM", null); }
		}

		public static Location Uruguay {
			get { return new Location ("UY", null); }
		}

		public static Location Uzbekistan {
			get { return new Location ("UZ", null); }
		}

		public static Location HolySee {
			get { return new Location ("VA", null); }
		}

		public static Location SaintVincentAndTheGrenadines {
			get { return new Location ("VC", null); }
		}

		public static Location Venezuela {
			get { return new Location ("VE", null); }
		}

		public static Location BritishVirginIslands {
			get { return new Location ("VG", null); }
		}

		public static Location USVirginIslands {
			get { return new Location ("VI", null); }
		}

		public static Location VietNam {
			get { return new Location ("VN", null); }
		}

		public static Location Vanuatu {
			get { return new Location ("VU", null); }
		}

		public static Location WallisAndFutuna {
			get { return new Location ("WF", null); }
		}

		public static Location Samoa {
			get { return new Location ("WS", null); }
		}

		public static Location Yemen {
			get { return new Location ("YE", null); }
		}

		/// <summary>
		/// Mayotte renders "YT", while Canada.Yukon renders "CA,YT". Hashing the joined string
		/// keeps these apart.
		/// </summary>
		public static Location Mayotte {
			get { return new Location ("YT", null); }
		}

		public static Location SouthAfrica {
			get { return new Location ("ZA", null); }
		}

		public static Location Zambia {
			get { return new Location ("ZM", null); }
		}

		public static Location Zimbabwe {
			get { return new Location ("ZW", null); }
		}

		/// <summary>
		/// Groups the Canadian provinces and territories. It has no fields and is used only through
		/// its static properties. Being nested in Location, it can call the private constructor.
		/// Every value here carries country "CA", and no property in Location yields a bare "CA",
		/// so each Canadian location from this class has a subdivision.
		/// </summary>
		public class Canada
		{
			/// <summary>
			/// Renders "CA,AB": the subdivision is non-empty, so ToString appends a comma and "AB"
			/// to the country code.
			/// </summary>
			public static Location Alberta {
				get { return new Location ("CA", "AB"); }
			}

			public static Location BritishColumbia {
				get { return new Location ("CA", "BC"); }
			}

			public static Location Manitoba {
				get { return new Location ("CA", "MB"); }
			}

			public static Location NewBrunswick {
				get { return new Location ("CA", "NB"); }
			}

			public static Location NewfoundlandAndLabrador {
				get { return new Location ("CA", "NL"); }
			}

			public static Location NovaScotia {
				get { return new Location ("CA", "NS"); }
			}

			public static Location NorthwestTerritories {
				get { return new Location ("CA", "NT"); }
			}

			public static Location Nunavut {
				get { return new Location ("CA", "NU"); }
			}

			public static Location Ontario {
				get { return new Location ("CA", "ON"); }
			}

			public static Location PrinceEdwardIsland {
				get { return new Location ("CA", "PE"); }
			}

			public static Location Quebec {
				get { return new Location ("CA", "QC"); }
			}

			public static Location Saskatchewan {
				get { return new Location ("CA", "SK"); }
			}

			public static Location Yukon {
				get { return new Location ("CA", "YT"); }
			}

		}

		/// <summary>
		/// Groups the US states and the District of Columbia in the same way as Canada. Each
		/// property passes country "US" and a two-letter subdivision to the private constructor. No
		/// property in Location yields a bare "US", so every US value from this class renders as
		/// "US," followed by its code.
		/// </summary>
		public class UnitedStatesOfAmerica
		{
			public static Location Alaska {
				get { return new Location ("US", "AK"); }
			}

			public static Location Alabama {
				get { return new Location ("US", "AL"); }
			}

			public static Location Arkansas {
				get { return new Location ("US", "AR"); }
			}

			public static Location Arizona {
				get { return new Location ("US", "AZ"); }
			}

			/// <summary>
			/// Renders "US,CA". The subdivision "CA" here does not clash with the Canadian values,
			/// which all begin with "CA," and put the province code second.
			/// </summary>
			public static Location California {
				get { return new Location ("US", "CA"); }
			}

			public static Location Colorado {
				get { return new Location ("US", "CO"); }
			}

			public static Location Connecticut {
				get { return new Location ("US", "CT"); }
			}

			public static Location DistrictOfColumbia {
				get { return new Location ("US", "DC"); }
			}

			public static Location Delaware {
				get { return new Location ("US", "DE"); }
			}

			public static Location Florida {
				get { return new Location ("US", "FL"); }
			}

			/// <summary>
			/// Renders "US,GA", which is distinct from both the top-level Georgia ("GE") and Gabon
			/// ("GA"). Outside this class, reach it as UnitedStatesOfAmerica.Georgia.
			/// </summary>
			public static Location Georgia {
				get { return new Location ("US", "GA"); }
			}

			public static Location Hawaii {
				get { return new Location ("US", "HI"); }
			}

			public static Location Iowa {
				get { return new Location ("US", "IA"); }
			}

			public static Location Idaho {
				get { return new Location ("US", "ID"); }
			}

			/// <summary>
			/// Renders "US,IL", while the top-level Israel renders "IL", so the two never compare
			/// equal.
			/// </summary>
			public static Location Illinois {
				get { return new Location ("US", "IL"); }
			}

			public static Location Indiana {
				get { return new Location ("US", "IN"); }
			}

			public static Location Kansas {
				get { return new Location ("US", "KS"); }
			}
			public static Location Kentucky {
				get { return new Location ("US", "KY"); }
			}
			public static Location Louisiana {
				get { return new Location ("US", "LA"); }
			}
			/// <summary>
			/// Renders "US,MA", while the top-level Morocco renders "MA". Like every property here,
			/// it returns a new object on each read.
			/// </summary>
			public static Location Massachusetts {
				get { return new Location ("US", "MA"); }
			}
			public static Location Maryland {
				get { return new Location ("US", "MD"); }
			}
			public static Location Maine {
				get { return new Location ("US", "ME"); }
			}
			public static Location Michigan {
				get { return new Location ("US", "MI"); }
			}
			public static Location Minnesota {
				get { return new Location ("US", "MN"); }
			}
			public static Location Missouri {
				get { return new Location ("US", "MO"); }
			}
			public static Location Mississippi {
				get { return new Location ("US", "MS"); }
			}
			public static Location Montana {
				get { return new Location ("US", "MT"); }
			}
			public static Location NorthCarolina {
				get { return new Location ("US", "NC"); }
			}
			public static Location NorthDakota {
				get { return new Location ("US", "ND"); }
			}
			public static Location Nebraska {
				get { return new Location ("US", "NE"); }
			}
			public static Location NewHampshire {
				get { return new Location ("US", "NH"); }
			}
			public static Location NewJersey {
				get { return new Location ("US", "NJ"); }
			}
			public static Location NewMexico {
				get { return new Location ("US", "NM"); }
			}
			public static Location Nevada {
				get { return new Location ("US", "NV"); }
			}
			public static Location NewYork {
				get { return new Location ("US", "NY"); }
			}
			public static Location Ohio {
				get { return new Location ("US", "OH"); }
			}
			public static Location Oklahoma {
				get { return new Location ("US", "OK"); }
			}
			public static Location Oregon {
				get { return new Location ("US", "OR"); }
			}
			public static Location Pennsylvania {
				get { return new Location ("US", "PA"); }
			}
			public static Location RhodeIsland {
				get { return new Location ("US", "RI"); }
			}
			public static Location SouthCarolina {
				get { return new Location ("US", "SC"); }
			}
			public static Location SouthDakota {
				get { return new Location ("US", "SD"); }
			}
			public static Location Tennessee {
				get { return new Location ("US", "TN"); }
			}
			public static Location Texas {
				get { return new Location ("US", "TX"); }
			}
			public static Location Utah {
				get { return new Location ("US", "UT"); }
			}
			public static Location Virginia {
				get { return new Location ("US", "VA"); }
			}
			public static Location Vermont {
				get { return new Location ("US", "VT"); }
			}
			public static Location Washington {
				get { return new Location ("US", "WA"); }
			}
			public static Location Wisconsin {
				get { return new Location ("US", "WI"); }
			}
			public static Location WestVirginia {
				get { return new Location ("US", "WV"); }
			}
			/// <summary>
			/// Renders "US,WY". As with every property in this class, each read gives a new object,
			/// so any check against it should use Equals or a hash-based collection rather than a
			/// reference comparison.
			/// </summary>
			public static Location Wyoming {
				get { return new Location ("US", "WY"); }
			}
		}
	}
}
