/*
 * Supplies the wing items' names, lore and status-effect texts in many languages and registers
 * them with the Jotunn localization system. A static table maps each language name to eight
 * strings covering two of the wings. For turns one language's strings into a dictionary of
 * localization keys. It fills the nidhogg and tyr keys from WingIdentityLocalization and merges in
 * tooltip text from WingTooltipLocalization. Register runs For once per table entry and adds each
 * result to a single CustomLocalization. The table is the only shared state, and nothing here
 * writes to it after it is built, so For can be called alone for one language.
 */
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;

namespace WingsOfTheForgottenGods.Localization
{
    /// <summary>
    /// Being static, the class has no instances and keeps no per-call state. The static field
    /// initializer builds Translations, with every language array, no later than its first use by
    /// Register or For. For passes the same language string on to WingIdentityLocalization and
    /// WingTooltipLocalization. So a language added to Translations also reaches those two, and
    /// what they return for it decides the nidhogg, tyr and tooltip keys for that language.
    /// </summary>
    internal static class WingLocalization
    {
        /// <summary>
        /// Each value is an eight-slot array in a fixed order. Slot 0 is the hraesvelgr item name,
        /// 1 its item description, 2 its status-effect name and 3 its status-effect description;
        /// slots 4 to 7 hold the same four texts for the crimson tar wings. For reads only by
        /// position, so two swapped arguments put text under the wrong key without any error, and a
        /// shorter array throws IndexOutOfRangeException when For builds that language. Keys are
        /// compared case-sensitively by the default string comparer. Because the initializer
        /// assigns through the indexer, a language listed twice keeps its last entry instead of
        /// throwing.
        /// </summary>
        private static readonly Dictionary<string, string[]> Translations = new Dictionary<string, string[]>
        {
            ["English"] = T(
                "Wings of Hraesvelgr",
                "A gift from the great eagle who waits at the edge of heaven. Black, ivory and golden feathers remember the winds between worlds, lending their bearer speed and mastery of the open sky.",
                "Legacy of Hraesvelgr",
                "Grants flight.~Prevents all fall damage.~The aerial hunt preserves 80% of combat stamina.~A following wind carries you faster.~A mighty wingbeat casts lesser foes aside.",
                "Crimson Tar Wings",
                "Born from the blood of the fallen and the living tar of ancient beasts. Beneath their black skin something hungry still stirs, yearning for the open sky.",
                "Blood and Living Tar",
                "Grants flight.~Prevents all fall damage.~The tar-born recognize one of their own.~Living tar no longer binds your limbs.~Leech-blood restores life in close combat."
            ),
            ["Swedish"] = T(
                "Hräsvelgs vingar",
                "En gåva från den väldiga örnen vid himlens rand. Svarta, elfenbensvita och gyllene fjädrar minns vindarna mellan världarna och skänker snabbhet och herravälde över den öppna skyn.",
                "Hräsvelgs arv",
                "Ger förmågan att flyga.~Förhindrar all fallskada.~Luftjakten sparar 80 % av stridsuthålligheten.~Medvind för dig snabbare fram.~Ett mäktigt vingslag slungar undan svagare fiender.",
                "Blodröda tjärvingar",
                "Födda ur de fallnas blod och uråldriga bestars levande tjära. Under den svarta huden rör sig ännu något hungrigt som längtar efter den öppna skyn.",
                "Blod och levande tjära",
                "Ger förmågan att flyga.~Förhindrar all fallskada.~De tjärfödda känner igen en av sina egna.~Levande tjära fjättrar dig inte längre.~Igelblod återger liv i närstrid."
            ),
            ["French"] = T(
                "Ailes de Hræsvelgr",
                "Un don du grand aigle qui veille aux confins du ciel. Leurs plumes noires, ivoire et dorées se souviennent des vents entre les mondes et accordent vitesse et maîtrise des cieux.",
                "Héritage de Hræsvelgr",
                "Permet de voler.~Annule tous les dégâts de chute.~La chasse aérienne préserve 80 % de l'endurance de combat.~Le vent arrière vous porte plus vite.~Un puissant battement repousse les ennemis mineurs.",
                "Ailes de goudron cramoisi",
                "Nées du sang des défunts et du goudron vivant de bêtes antiques. Sous leur peau noire remue encore une faim avide de ciel ouvert.",
                "Sang et goudron vivant",
                "Permet de voler.~Annule tous les dégâts de chute.~Les créatures du goudron reconnaissent l'un des leurs.~Le goudron vivant ne vous entrave plus.~Le sang de sangsue rend de la vie au corps à corps."
            ),
            ["Italian"] = T(
                "Ali di Hræsvelgr",
                "Un dono della grande aquila che attende ai confini del cielo. Le piume nere, avorio e dorate ricordano i venti tra i mondi e donano velocità e dominio dei cieli.",
                "Retaggio di Hræsvelgr",
                "Permette di volare.~Previene ogni danno da caduta.~La caccia aerea preserva l'80% della resistenza in combattimento.~Il vento in coda ti sospinge più veloce.~Un possente battito respinge i nemici minori.",
                "Ali di catrame cremisi",
                "Nate dal sangue dei caduti e dal catrame vivente di bestie antiche. Sotto la pelle nera si agita ancora qualcosa di affamato, bramoso del cielo aperto.",
                "Sangue e catrame vivente",
                "Permette di volare.~Previene ogni danno da caduta.~I nati dal catrame riconoscono uno dei loro.~Il catrame vivente non ti imprigiona più.~Il sangue di sanguisuga restituisce vita nel corpo a corpo."
            ),
            ["German"] = T(
                "Hræsvelgrs Flügel",
                "Ein Geschenk des gewaltigen Adlers am Rand des Himmels. Schwarze, elfenbeinfarbene und goldene Federn bewahren die Winde zwischen den Welten und verleihen Schnelligkeit und Herrschaft über den freien Himmel.",
                "Hræsvelgrs Vermächtnis",
                "Ermöglicht das Fliegen.~Verhindert jeglichen Fallschaden.~Die Luftjagd spart 80 % der Kampfausdauer.~Rückenwind trägt dich schneller.~Ein mächtiger Flügelschlag schleudert schwächere Feinde fort.",
                "Karmesinrote Teerflügel",
                "Geboren aus dem Blut der Gefallenen und dem lebenden Teer uralter Bestien. Unter ihrer schwarzen Haut regt sich noch etwas Hungriges, das nach dem offenen Himmel verlangt.",
                "Blut und lebender Teer",
                "Ermöglicht das Fliegen.~Verhindert jeglichen Fallschaden.~Teerbrut erkennt dich als ihresgleichen.~Lebender Teer fesselt deine Glieder nicht mehr.~Egelblut schenkt im Nahkampf Leben zurück."
            ),
            ["Spanish"] = T(
                "Alas de Hræsvelgr",
                "Un regalo de la gran águila que aguarda en el confín del cielo. Sus plumas negras, marfil y doradas recuerdan los vientos entre mundos y otorgan velocidad y dominio del firmamento.",
                "Legado de Hræsvelgr",
                "Permite volar.~Evita todo el daño por caída.~La caza aérea conserva un 80 % de la resistencia de combate.~El viento a favor te lleva más rápido.~Un poderoso aleteo aparta a los enemigos menores.",
                "Alas de brea carmesí",
                "Nacidas de la sangre de los caídos y la brea viviente de bestias antiguas. Bajo su piel negra aún se agita algo hambriento que ansía el cielo abierto.",
                "Sangre y brea viviente",
                "Permite volar.~Evita todo el daño por caída.~Los nacidos de la brea reconocen a uno de los suyos.~La brea viviente ya no inmoviliza tus miembros.~La sangre de sanguijuela restaura vida en combate cuerpo a cuerpo."
            ),
            ["Russian"] = T(
                "Крылья Хресвельга",
                "Лёгкие крылья, несущие владельца по ветру и позволяющие управлять воздушной волной.",
                "Наследие Хресвельга",
                "Даруют полёт и защищают владельца от падения.~В воздухе сохраняют выносливость и набирают силу попутного ветра.~Могучий взмах отбрасывает и оглушает врагов.",
                "Багровые дегтевые крылья",
                "Порождение крови павших и живого дёгтя древних чудовищ. Под чёрной кожей всё ещё шевелится нечто голодное, рвущееся в открытое небо.",
                "Кровь и живой дёготь",
                "Позволяют летать.~Полностью защищают от урона при падении.~Дегтевые твари признают в вас своего.~Живой дёготь больше не сковывает движения.~Кровь пиявки возвращает жизнь в ближнем бою."
            ),
            ["Romanian"] = T(
                "Aripile lui Hræsvelgr",
                "Un dar de la marele vultur ce așteaptă la marginea cerului. Penele negre, albe și aurii își amintesc vânturile dintre lumi și dăruiesc iuțeală și stăpânire asupra văzduhului.",
                "Moștenirea lui Hræsvelgr",
                "Îți permite să zbori.~Previne orice daună din cădere.~Vânătoarea aeriană păstrează 80% din rezistența de luptă.~Vântul din spate te poartă mai repede.~O bătaie puternică aruncă dușmanii mai slabi.",
                "Aripi de gudron purpuriu",
                "Născute din sângele celor căzuți și gudronul viu al fiarelor străvechi. Sub pielea neagră încă se zbate ceva flămând după cerul liber.",
                "Sânge și gudron viu",
                "Îți permite să zbori.~Previne orice daună din cădere.~Făpturile gudronului te recunosc drept unul de-al lor.~Gudronul viu nu te mai împiedică.~Sângele de lipitoare redă viață în lupta corp la corp."
            ),
            ["Bulgarian"] = T(
                "Крилете на Хресвелгр",
                "Дар от великия орел, който чака на края на небето. Черните, белите и златните пера помнят ветровете между световете и даряват бързина и власт над откритото небе.",
                "Заветът на Хресвелгр",
                "Позволява летене.~Предпазва от всякакви щети при падане.~Въздушният лов запазва 80% от издръжливостта в бой.~Попътният вятър те носи по-бързо.~Могъщ замах отблъсква по-слабите врагове.",
                "Пурпурни катранени крила",
                "Родени от кръвта на падналите и живия катран на древни зверове. Под черната им кожа още се движи нещо гладно за откритото небе.",
                "Кръв и жив катран",
                "Позволява летене.~Предпазва от всякакви щети при падане.~Катранените твари те приемат за свой.~Живият катран вече не те сковава.~Кръвта на пиявицата връща живот в близък бой."
            ),
            ["Macedonian"] = T(
                "Крилјата на Хресвелгр",
                "Дар од големиот орел што чека на работ од небото. Црните, белите и златните пердуви ги паметат ветровите меѓу световите и даруваат брзина и власт над отвореното небо.",
                "Наследството на Хресвелгр",
                "Овозможува летање.~Ја спречува сета штета од паѓање.~Воздушниот лов зачувува 80% од издржливоста во борба.~Поволниот ветер те носи побрзо.~Моќен замав ги отфрла послабите непријатели.",
                "Багрени катрански крилја",
                "Родени од крвта на паднатите и живиот катран на древните ѕверови. Под црната кожа сè уште се движи нешто гладно за отвореното небо.",
                "Крв и жив катран",
                "Овозможува летање.~Ја спречува сета штета од паѓање.~Катранските суштества те препознаваат како свој.~Живиот катран веќе не те врзува.~Крвта од пијавица враќа живот во блиска борба."
            ),
            ["Finnish"] = T(
                "Hræsvelgrin siivet",
                "Lahja suurelta kotkalta, joka odottaa taivaan reunalla. Mustat, norsunluunvalkeat ja kultaiset sulat muistavat maailmojen väliset tuulet ja suovat kantajalleen nopeutta sekä taivaan herruuden.",
                "Hræsvelgrin perintö",
                "Mahdollistaa lentämisen.~Estää kaiken putoamisvahingon.~Ilmametsästys säästää 80 % taistelukestävyydestä.~Myötätuuli kantaa nopeammin.~Mahtava siivenisku paiskaa heikommat viholliset syrjään.",
                "Karmiininpunaiset tervasiivet",
                "Syntyneet kaatuneiden verestä ja muinaisten petojen elävästä tervasta. Mustan ihon alla liikehtii yhä jotakin, joka janoaa avointa taivasta.",
                "Veri ja elävä terva",
                "Mahdollistaa lentämisen.~Estää kaiken putoamisvahingon.~Tervasyntyiset tunnistavat sinut omakseen.~Elävä terva ei enää kahlehdi.~Iilimadon veri palauttaa elämää lähitaistelussa."
            ),
            ["Danish"] = T(
                "Hræsvelgrs vinger",
                "En gave fra den store ørn, der venter ved himlens rand. Sorte, elfenbenshvide og gyldne fjer husker vinden mellem verdener og skænker fart og herredømme over den åbne himmel.",
                "Hræsvelgrs arv",
                "Giver evnen til at flyve.~Forhindrer al faldskade.~Luftjagten sparer 80 % kampudholdenhed.~Medvind bærer dig hurtigere.~Et mægtigt vingeslag kaster svagere fjender bort.",
                "Karmosinrøde tjærevinger",
                "Født af de faldnes blod og levende tjære fra ældgamle bæster. Under den sorte hud rører sig stadig noget, der hungrer efter den åbne himmel.",
                "Blod og levende tjære",
                "Giver evnen til at flyve.~Forhindrer al faldskade.~De tjærefødte genkender en af deres egne.~Levende tjære binder dig ikke længere.~Igleblod giver liv tilbage i nærkamp."
            ),
            ["Norwegian"] = T(
                "Hræsvelgrs vinger",
                "En gave fra den store ørnen som venter ved himmelranden. Svarte, elfenbenshvite og gylne fjær husker vinden mellom verdenene og gir fart og herredømme over åpen himmel.",
                "Hræsvelgrs arv",
                "Gir evnen til å fly.~Forhindrer all fallskade.~Luftjakten sparer 80 % kamputholdenhet.~Medvind bærer deg raskere.~Et mektig vingeslag kaster svakere fiender unna.",
                "Karmosinrøde tjærevinger",
                "Født av de falnes blod og levende tjære fra eldgamle beist. Under den svarte huden rører fortsatt noe som hungrer etter åpen himmel.",
                "Blod og levende tjære",
                "Gir evnen til å fly.~Forhindrer all fallskade.~De tjærefødte kjenner igjen en av sine egne.~Levende tjære binder deg ikke lenger.~Igleblod gir liv tilbake i nærkamp."
            ),
            ["Icelandic"] = T(
                "Vængir Hræsvelgs",
                "Gjöf frá hinum mikla erni sem bíður við jaðar himins. Svartar, hvítar og gylltar fjaðrir muna vindana milli heima og veita hraða og vald yfir opnum himni.",
                "Arfleifð Hræsvelgs",
                "Veitir flug.~Kemur í veg fyrir allt fallskaða.~Loftveiðin sparar 80% bardagaþols.~Meðvindur ber þig hraðar.~Máttugt vængjaslag hrindir veikari óvinum frá.",
                "Dökkrauðir tjöruvængir",
                "Fæddir úr blóði fallinna og lifandi tjöru fornra skepna. Undir svörtu skinninu hrærist enn eitthvað sem hungrar eftir opnum himni.",
                "Blóð og lifandi tjara",
                "Veitir flug.~Kemur í veg fyrir allt fallskaða.~Tjöruskepnur þekkja þig sem einn af sínum.~Lifandi tjara bindur þig ekki lengur.~Blóð blóðsugu endurheimtir líf í návígi."
            ),
            ["Turkish"] = T(
                "Hræsvelgr'in Kanatları",
                "Göğün ucunda bekleyen yüce kartalın armağanı. Siyah, fildişi ve altın tüyler dünyalar arasındaki rüzgârları hatırlar; taşıyanına hız ve açık göklerin hâkimiyetini verir.",
                "Hræsvelgr'in Mirası",
                "Uçmayı sağlar.~Tüm düşme hasarını önler.~Havadaki av, savaş dayanıklılığının %80'ini korur.~Arkadan esen rüzgâr seni hızlandırır.~Güçlü bir kanat çırpışı zayıf düşmanları savurur.",
                "Kızıl Katran Kanatları",
                "Düşenlerin kanından ve kadim yaratıkların canlı katranından doğdu. Siyah derinin altında açık göğe susamış bir şey hâlâ kıpırdanıyor.",
                "Kan ve Canlı Katran",
                "Uçmayı sağlar.~Tüm düşme hasarını önler.~Katran yaratıkları seni kendilerinden sayar.~Canlı katran artık uzuvlarını bağlamaz.~Sülük kanı yakın dövüşte can yeniler."
            ),
            ["Lithuanian"] = T(
                "Hræsvelgro sparnai",
                "Didžiojo erelio, laukiančio dangaus pakraštyje, dovana. Juodos, dramblio kaulo ir auksinės plunksnos mena vėjus tarp pasaulių ir dovanoja greitį bei valdžią atvirame danguje.",
                "Hræsvelgro palikimas",
                "Leidžia skristi.~Apsaugo nuo visos kritimo žalos.~Oro medžioklė sutaupo 80 % kovos ištvermės.~Pavėjui skrendi greičiau.~Galingas sparnų mostas nubloškia silpnesnius priešus.",
                "Raudonojo deguto sparnai",
                "Gimę iš kritusiųjų kraujo ir senovinių žvėrių gyvo deguto. Po juoda oda vis dar juda kažkas, alkstantis atviro dangaus.",
                "Kraujas ir gyvas degutas",
                "Leidžia skristi.~Apsaugo nuo visos kritimo žalos.~Deguto padarai laiko tave savu.~Gyvas degutas tavęs nebevaržo.~Dėlių kraujas atkuria gyvybę artimoje kovoje."
            ),
            ["Czech"] = T(
                "Křídla Hræsvelgra",
                "Dar od velkého orla, jenž čeká na okraji nebes. Černé, slonovinové a zlaté peří pamatuje větry mezi světy a propůjčuje rychlost i vládu nad otevřenou oblohou.",
                "Hræsvelgrův odkaz",
                "Umožňuje létat.~Zabraňuje veškerému poškození pádem.~Vzdušný lov šetří 80 % bojové výdrže.~Vítr v zádech tě nese rychleji.~Mocný úder křídel odmrští slabší nepřátele.",
                "Karmínová dehtová křídla",
                "Zrozena z krve padlých a živého dehtu prastarých bestií. Pod černou kůží se stále hýbe něco hladového po otevřeném nebi.",
                "Krev a živý dehet",
                "Umožňuje létat.~Zabraňuje veškerému poškození pádem.~Dehtoví tvorové tě považují za svého.~Živý dehet tě již nespoutá.~Krev pijavice obnovuje život v boji zblízka."
            ),
            ["Hungarian"] = T(
                "Hræsvelgr szárnyai",
                "A menny peremén várakozó hatalmas sas ajándéka. Fekete, elefántcsont és arany tollai őrzik a világok közötti szelek emlékét, gyorsaságot és uralmat adva a nyílt ég felett.",
                "Hræsvelgr öröksége",
                "Lehetővé teszi a repülést.~Minden zuhanási sebzést megakadályoz.~A légi vadászat 80%-kal csökkenti a harci állóképesség költségét.~A hátszél gyorsabban hordoz.~Egy hatalmas szárnycsapás félresöpri a gyengébb ellenfeleket.",
                "Karmazsin kátrányszárnyak",
                "Az elesettek véréből és ősi bestiák élő kátrányából születtek. Fekete bőrük alatt még mindig mozog valami, ami a nyílt égre éhezik.",
                "Vér és élő kátrány",
                "Lehetővé teszi a repülést.~Minden zuhanási sebzést megakadályoz.~A kátrányszülöttek maguk közül valónak ismernek.~Az élő kátrány többé nem béklyóz meg.~A piócavér közelharcban életet ad vissza."
            ),
            ["Slovak"] = T(
                "Krídla Hræsvelgra",
                "Dar od veľkého orla, ktorý čaká na okraji nebies. Čierne, slonovinové a zlaté perie si pamätá vetry medzi svetmi a dáva rýchlosť i vládu nad otvorenou oblohou.",
                "Hræsvelgrovo dedičstvo",
                "Umožňuje lietať.~Zabraňuje všetkému poškodeniu pádom.~Vzdušný lov šetrí 80 % bojovej výdrže.~Vietor v chrbte ťa nesie rýchlejšie.~Mocný úder krídel odhodí slabších nepriateľov.",
                "Karmínové dechtové krídla",
                "Zrodené z krvi padlých a živého dechtu prastarých beštií. Pod čiernou kožou sa stále hýbe niečo hladné po otvorenom nebi.",
                "Krv a živý decht",
                "Umožňuje lietať.~Zabraňuje všetkému poškodeniu pádom.~Dechtové tvory ťa považujú za svojho.~Živý decht ťa už nespútava.~Krv pijavice obnovuje život v boji nablízko."
            ),
            ["Polish"] = T(
                "Skrzydła Hræsvelgra",
                "Dar wielkiego orła czekającego na skraju niebios. Czarne, kościane i złote pióra pamiętają wiatry między światami, dając szybkość i władzę nad otwartym niebem.",
                "Dziedzictwo Hræsvelgra",
                "Pozwala latać.~Chroni przed wszelkimi obrażeniami od upadku.~Powietrzne łowy oszczędzają 80% wytrzymałości w walce.~Wiatr w plecy niesie cię szybciej.~Potężne uderzenie skrzydeł odrzuca słabszych wrogów.",
                "Karmazynowe skrzydła smoły",
                "Zrodzone z krwi poległych i żywej smoły pradawnych bestii. Pod ich czarną skórą wciąż porusza się coś głodnego otwartego nieba.",
                "Krew i żywa smoła",
                "Pozwala latać.~Chroni przed wszelkimi obrażeniami od upadku.~Smołowe istoty uznają cię za swojego.~Żywa smoła już cię nie krępuje.~Krew pijawki przywraca życie w walce wręcz."
            ),
            ["Dutch"] = T(
                "Vleugels van Hræsvelgr",
                "Een geschenk van de grote adelaar die aan de rand van de hemel wacht. Zwarte, ivoren en gouden veren herinneren zich de wind tussen werelden en schenken snelheid en heerschappij over de open lucht.",
                "Erfenis van Hræsvelgr",
                "Maakt vliegen mogelijk.~Voorkomt alle valschade.~De luchtjacht bespaart 80% gevechtsuithoudingsvermogen.~Meewind draagt je sneller.~Een machtige vleugelslag werpt zwakkere vijanden opzij.",
                "Karmozijnen teervleugels",
                "Geboren uit het bloed van de gevallenen en de levende teer van oeroude beesten. Onder hun zwarte huid beweegt nog iets dat hongert naar de open lucht.",
                "Bloed en levende teer",
                "Maakt vliegen mogelijk.~Voorkomt alle valschade.~Teerwezens herkennen je als een van hen.~Levende teer bindt je niet langer.~Bloedzuigerbloed herstelt leven in lijf-aan-lijfgevechten."
            ),
            ["Portuguese_European"] = T(
                "Asas de Hræsvelgr",
                "Uma dádiva da grande águia que espera nos confins do céu. Penas negras, marfim e douradas recordam os ventos entre mundos e concedem velocidade e domínio dos céus.",
                "Legado de Hræsvelgr",
                "Permite voar.~Evita todo o dano de queda.~A caça aérea preserva 80% da resistência de combate.~O vento de cauda leva-te mais depressa.~Um poderoso bater de asas afasta inimigos menores.",
                "Asas de alcatrão carmesim",
                "Nascidas do sangue dos caídos e do alcatrão vivo de feras antigas. Sob a pele negra ainda se agita algo faminto pelo céu aberto.",
                "Sangue e alcatrão vivo",
                "Permite voar.~Evita todo o dano de queda.~As criaturas do alcatrão reconhecem-te como um dos seus.~O alcatrão vivo já não te prende.~O sangue de sanguessuga restaura vida no combate corpo a corpo."
            ),
            ["Portuguese_Brazilian"] = T(
                "Asas de Hræsvelgr",
                "Um presente da grande águia que aguarda no limite do céu. Penas negras, marfim e douradas lembram os ventos entre mundos e concedem velocidade e domínio dos céus.",
                "Legado de Hræsvelgr",
                "Permite voar.~Evita todo dano de queda.~A caça aérea preserva 80% da energia de combate.~O vento a favor leva você mais rápido.~Uma poderosa batida de asas afasta inimigos menores.",
                "Asas de piche carmesim",
                "Nascidas do sangue dos caídos e do piche vivo de feras antigas. Sob a pele negra ainda se move algo faminto pelo céu aberto.",
                "Sangue e piche vivo",
                "Permite voar.~Evita todo dano de queda.~As criaturas do piche reconhecem você como um dos seus.~O piche vivo não prende mais seus membros.~O sangue de sanguessuga restaura vida no combate corpo a corpo."
            ),
            ["Chinese"] = T(
                "赫拉斯瓦尔格之翼",
                "守候于天穹尽头的巨鹰所赐之礼。黑色、象牙色与金色羽毛铭记着世界之间的风，赋予佩戴者速度与翱翔长空的力量。",
                "赫拉斯瓦尔格的传承",
                "赋予飞行能力。~免疫所有坠落伤害。~空中狩猎节省80%的战斗耐力。~顺风使你飞得更快。~强劲振翅可击退弱小敌人。",
                "猩红焦油之翼",
                "由亡者之血与远古巨兽的活焦油孕育而生。漆黑皮膜之下，仍有某种饥饿之物渴望着辽阔天空。",
                "鲜血与活焦油",
                "赋予飞行能力。~免疫所有坠落伤害。~焦油生物视你为同类。~活焦油不再束缚你的四肢。~水蛭之血可在近战中恢复生命。"
            ),
            ["Chinese_Trad"] = T(
                "赫拉斯瓦爾格之翼",
                "守候於天穹盡頭的巨鷹所賜之禮。黑色、象牙色與金色羽毛銘記著世界之間的風，賦予佩戴者速度與翱翔長空的力量。",
                "赫拉斯瓦爾格的傳承",
                "賦予飛行能力。~免疫所有墜落傷害。~空中狩獵節省80%的戰鬥耐力。~順風使你飛得更快。~強勁振翅可擊退弱小敵人。",
                "猩紅焦油之翼",
                "由亡者之血與遠古巨獸的活焦油孕育而生。漆黑皮膜之下，仍有某種飢餓之物渴望著遼闊天空。",
                "鮮血與活焦油",
                "賦予飛行能力。~免疫所有墜落傷害。~焦油生物視你為同類。~活焦油不再束縛你的四肢。~水蛭之血可在近戰中恢復生命。"
            ),
            ["Japanese"] = T(
                "フレスヴェルグの翼",
                "天の果てで待つ大鷲からの贈り物。黒、象牙、黄金の羽根は世界の狭間を吹く風を覚えており、持つ者に速さと大空を制する力を授ける。",
                "フレスヴェルグの遺産",
                "飛行できる。~落下ダメージを完全に防ぐ。~空中での狩りは戦闘スタミナを80%節約する。~追い風が速度を高める。~力強い羽ばたきで弱い敵を吹き飛ばす。",
                "深紅のタールの翼",
                "倒れた者の血と古き獣の生きたタールから生まれた。黒い皮膜の下では、空を渇望する何かが今も蠢いている。",
                "血と生きたタール",
                "飛行できる。~落下ダメージを完全に防ぐ。~タールの眷属は同族として扱う。~生きたタールに動きを奪われない。~蛭の血が近接戦闘で生命を取り戻す。"
            ),
            ["Korean"] = T(
                "흐레스벨그의 날개",
                "하늘 끝에서 기다리는 거대한 독수리의 선물. 검은빛과 상아빛, 황금빛 깃털은 세계 사이의 바람을 기억하며 착용자에게 속도와 창공을 다스리는 힘을 준다.",
                "흐레스벨그의 유산",
                "비행할 수 있다.~모든 낙하 피해를 막는다.~공중 사냥 시 전투 스태미나를 80% 절약한다.~순풍을 타면 더 빨라진다.~강력한 날갯짓으로 약한 적을 밀쳐낸다.",
                "진홍빛 타르 날개",
                "쓰러진 자들의 피와 고대 짐승의 살아 있는 타르에서 태어났다. 검은 피부 아래에는 드넓은 하늘을 갈망하는 무언가가 아직 꿈틀거린다.",
                "피와 살아 있는 타르",
                "비행할 수 있다.~모든 낙하 피해를 막는다.~타르 생물들이 동족으로 여긴다.~살아 있는 타르에 더는 움직임을 빼앗기지 않는다.~거머리의 피가 근접 전투에서 생명력을 회복한다."
            ),
            ["Hindi"] = T(
                "ह्रैस्वेल्ग्र के पंख",
                "आकाश के छोर पर प्रतीक्षा करने वाले महान गरुड़ का उपहार। काले, हाथीदाँती और सुनहरे पंख लोकों के बीच बहती हवाओं को याद रखते हैं और धारक को गति व खुले आकाश पर अधिकार देते हैं।",
                "ह्रैस्वेल्ग्र की विरासत",
                "उड़ने की शक्ति देता है।~गिरने से होने वाली सारी क्षति रोकता है।~हवाई शिकार युद्ध सहनशक्ति का 80% बचाता है।~पीछे से बहती हवा गति बढ़ाती है।~प्रबल पंख-प्रहार छोटे शत्रुओं को दूर फेंकता है।",
                "गहरे लाल तार के पंख",
                "गिरे हुओं के रक्त और प्राचीन पशुओं के जीवित तार से जन्मे। काली त्वचा के नीचे खुले आकाश का भूखा कुछ अब भी हिलता है।",
                "रक्त और जीवित तार",
                "उड़ने की शक्ति देता है।~गिरने से होने वाली सारी क्षति रोकता है।~तार के जीव तुम्हें अपना मानते हैं।~जीवित तार अब तुम्हें जकड़ता नहीं।~जोंक का रक्त निकट युद्ध में जीवन लौटाता है।"
            ),
            ["Thai"] = T(
                "ปีกแห่งฮแรสเวลเกอร์",
                "ของขวัญจากอินทรีผู้ยิ่งใหญ่ซึ่งเฝ้ารออยู่ ณ สุดขอบฟ้า ขนนกสีดำ งาช้าง และทองคำจดจำสายลมระหว่างโลก มอบความเร็วและอำนาจเหนือเวหา",
                "มรดกแห่งฮแรสเวลเกอร์",
                "ทำให้บินได้~ป้องกันความเสียหายจากการตกทั้งหมด~การล่ากลางอากาศประหยัดพลังต่อสู้ 80%~ลมส่งท้ายพาให้เร็วขึ้น~การกระพือปีกอันทรงพลังผลักศัตรูที่อ่อนแอกว่าออกไป",
                "ปีกยางมะตอยสีชาด",
                "ถือกำเนิดจากเลือดของผู้ล่วงลับและยางมะตอยมีชีวิตของอสูรโบราณ ใต้ผิวสีดำยังมีบางสิ่งที่หิวกระหายท้องฟ้ากว้างขยับอยู่",
                "เลือดและยางมะตอยมีชีวิต",
                "ทำให้บินได้~ป้องกันความเสียหายจากการตกทั้งหมด~สิ่งมีชีวิตแห่งยางมะตอยยอมรับว่าเจ้าเป็นพวกเดียวกัน~ยางมะตอยมีชีวิตไม่อาจพันธนาการเจ้า~เลือดปลิงฟื้นพลังชีวิตในการต่อสู้ระยะประชิด"
            ),
            ["Abenaki"] = T(
                "Wings of Hræsvelgr",
                "A gift from the great eagle at the edge of heaven. Its feathers remember the winds between worlds and grant mastery of the open sky.",
                "Legacy of Hræsvelgr",
                "Grants flight.~Prevents all fall damage.~The aerial hunt preserves 80% of combat stamina.~A following wind carries you faster.~A mighty wingbeat casts lesser foes aside.",
                "Crimson Tar Wings",
                "Born from fallen blood and the living tar of ancient beasts. Something hungry still stirs beneath their black skin.",
                "Blood and Living Tar",
                "Grants flight.~Prevents all fall damage.~The tar-born recognize their own.~Living tar cannot bind you.~Leech-blood restores life in close combat."
            ),
            ["Croatian"] = T(
                "Krila Hræsvelgra",
                "Dar velikog orla koji čeka na rubu neba. Crno, bjelokosno i zlatno perje pamti vjetrove među svjetovima te daruje brzinu i vlast nad otvorenim nebom.",
                "Hræsvelgrovo nasljeđe",
                "Omogućuje let.~Sprječava svu štetu od pada.~Zračni lov čuva 80% borbene izdržljivosti.~Vjetar u leđa nosi te brže.~Snažan zamah krila odbacuje slabije neprijatelje.",
                "Grimizna katranska krila",
                "Rođena iz krvi palih i živog katrana drevnih zvijeri. Pod crnom kožom još se miče nešto gladno otvorenog neba.",
                "Krv i živi katran",
                "Omogućuje let.~Sprječava svu štetu od pada.~Katranska stvorenja prepoznaju te kao svojega.~Živi katran više te ne sputava.~Krv pijavice vraća život u bliskoj borbi."
            ),
            ["Georgian"] = T(
                "ჰრესველგრის ფრთები",
                "ზეცის კიდესთან მომლოდინე დიდი არწივის საჩუქარი. შავი, სპილოსძვლისფერი და ოქროს ბუმბული სამყაროთა შორის ქარებს იმახსოვრებს და მფლობელს სისწრაფესა და ღია ცაზე ძალაუფლებას ანიჭებს.",
                "ჰრესველგრის მემკვიდრეობა",
                "ფრენის უნარს გაძლევს.~ვარდნის ყოველგვარ ზიანს აცილებს.~ჰაერში ნადირობა საბრძოლო გამძლეობის 80%-ს ზოგავს.~ზურგის ქარი უფრო სწრაფად მიგაქროლებს.~ძლიერი ფრთის მოქნევა სუსტ მტრებს უკუაგდებს.",
                "მეწამული კუპრის ფრთები",
                "დაცემულთა სისხლისა და უძველესი მხეცების ცოცხალი კუპრისგან შობილი. შავი კანის ქვეშ ჯერ კიდევ მოძრაობს რაღაც, რასაც ღია ცა სწყურია.",
                "სისხლი და ცოცხალი კუპრი",
                "ფრენის უნარს გაძლევს.~ვარდნის ყოველგვარ ზიანს აცილებს.~კუპრის არსებები თავისიანად გცნობენ.~ცოცხალი კუპრი ვეღარ გბოჭავს.~წურბელის სისხლი ახლო ბრძოლაში სიცოცხლეს აღადგენს."
            ),
            ["Greek"] = T(
                "Φτερά του Hræsvelgr",
                "Δώρο από τον μεγάλο αετό που περιμένει στην άκρη του ουρανού. Μαύρα, ελεφαντόχρωμα και χρυσά φτερά θυμούνται τους ανέμους ανάμεσα στους κόσμους και χαρίζουν ταχύτητα και κυριαρχία στον ανοιχτό ουρανό.",
                "Κληρονομιά του Hræsvelgr",
                "Επιτρέπει την πτήση.~Αποτρέπει κάθε ζημιά από πτώση.~Το εναέριο κυνήγι εξοικονομεί 80% αντοχή μάχης.~Ο ούριος άνεμος σε μεταφέρει γρηγορότερα.~Ένα ισχυρό χτύπημα φτερών απωθεί ασθενέστερους εχθρούς.",
                "Πορφυρά φτερά πίσσας",
                "Γεννημένα από το αίμα των πεσόντων και τη ζωντανή πίσσα αρχαίων θηρίων. Κάτω από το μαύρο δέρμα κινείται ακόμη κάτι που λαχταρά τον ανοιχτό ουρανό.",
                "Αίμα και ζωντανή πίσσα",
                "Επιτρέπει την πτήση.~Αποτρέπει κάθε ζημιά από πτώση.~Τα πλάσματα της πίσσας σε αναγνωρίζουν ως δικό τους.~Η ζωντανή πίσσα δεν σε δεσμεύει πια.~Το αίμα βδέλλας αποκαθιστά ζωή στη μάχη σώμα με σώμα."
            ),
            ["Serbian"] = T(
                "Крила Хресвелгра",
                "Дар великог орла који чека на рубу неба. Црно, бело и златно перје памти ветрове међу световима и дарује брзину и власт над отвореним небом.",
                "Наслеђе Хресвелгра",
                "Омогућава лет.~Спречава сву штету од пада.~Ваздушни лов чува 80% борбене издржљивости.~Ветар у леђа носи те брже.~Моћан замах крила одбацује слабије непријатеље.",
                "Гримизна катранска крила",
                "Рођена из крви палих и живог катрана древних звери. Под црном кожом још се помера нешто гладно отвореног неба.",
                "Крв и живи катран",
                "Омогућава лет.~Спречава сву штету од пада.~Катранска створења препознају те као свога.~Живи катран те више не спутава.~Крв пијавице враћа живот у блиској борби."
            ),
            ["Ukrainian"] = T(
                "Крила Хресвельґра",
                "Дар великого орла, що чекає на краю небес. Чорне, біле й золоте пір'я пам'ятає вітри між світами, даруючи швидкість і владу над відкритим небом.",
                "Спадщина Хресвельґра",
                "Дозволяє літати.~Повністю захищає від шкоди при падінні.~Повітряне полювання зберігає 80% витривалості в бою.~Попутний вітер несе вас швидше.~Могутній помах відкидає слабших ворогів.",
                "Багряні дьогтьові крила",
                "Породження крові полеглих і живого дьогтю давніх чудовиськ. Під чорною шкірою досі ворушиться щось голодне, що прагне відкритого неба.",
                "Кров і живий дьоготь",
                "Дозволяє літати.~Повністю захищає від шкоди при падінні.~Дьогтьові створіння визнають у вас свого.~Живий дьоготь більше не сковує рухів.~Кров п'явки повертає життя в ближньому бою."
            ),
            ["Latvian"] = T(
                "Hræsvelgra spārni",
                "Diženā ērgļa dāvana no debesu malas. Melnās, ziloņkaula un zelta spalvas atceras vējus starp pasaulēm un dāvā ātrumu un varu pār atklātām debesīm.",
                "Hræsvelgra mantojums",
                "Ļauj lidot.~Novērš visus krišanas bojājumus.~Gaisa medības ietaupa 80% kaujas izturības.~Ceļavējš nes tevi ātrāk.~Varens spārnu vēziens aizmet vājākus ienaidniekus.",
                "Karmīnsarkani darvas spārni",
                "Dzimuši no kritušo asinīm un seno zvēru dzīvās darvas. Zem melnās ādas joprojām kustas kas izsalcis pēc atklātām debesīm.",
                "Asinis un dzīvā darva",
                "Ļauj lidot.~Novērš visus krišanas bojājumus.~Darvas radības atzīst tevi par savējo.~Dzīvā darva tevi vairs nesaista.~Dēles asinis atjauno dzīvību tuvcīņā."
            )
        };

        /// <summary>
        /// Fetches one CustomLocalization from the Jotunn LocalizationManager singleton, then adds
        /// a complete key dictionary for every language in Translations to it, 36 languages in all.
        /// Nothing is caught. If For or AddTranslation throws for some language, Register stops
        /// there, and the languages already enumerated stay added while the rest are skipped.
        /// Dictionary enumeration order is not specified, so it is better not to rely on which
        /// languages are in place at that point. English gets no special treatment and is added the
        /// same way as every other entry.
        /// </summary>
        internal static void Register()
        {
            // The localization object is fetched once, before the loop, so all languages are added
            // to this single object and the manager is not asked again on each iteration.
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();
            // The loop only reads Translations. Adding or removing an entry while it runs would
            // make the enumerator throw InvalidOperationException, and no code in this class does
            // so. Each iteration builds a fresh dictionary through For, so there are as many For
            // calls as table entries.
            foreach (KeyValuePair<string, string[]> entry in Translations)
            {
                // For is given entry.Key rather than language, so the table lookup uses the
                // dictionary's own key even if AddTranslation writes a different value back
                // through its ref parameter. Both arguments are evaluated before AddTranslation
                // runs, so For has finished building, and the tooltip merge has finished, by the
                // time Jotunn receives the language.
                string language = entry.Key;
                // AddTranslation takes the language by ref, so the key is copied into the local
                // language first; the foreach variable and the dictionary key cannot be passed by
                // ref. Each language gets its own freshly built dictionary from For.
                localization.AddTranslation(ref language, For(entry.Key));
            }
        }

        /// <summary>
        /// Builds and returns a new dictionary from localization key to text for one language.
        /// Nothing is cached, so each call repeats the lookups and string replacements. Twenty keys
        /// come from three sources: this file's table for the hraesvelgr and crimson tar wings,
        /// WingIdentityLocalization for the nidhogg and tyr wings plus the bound effect's
        /// description and two messages, and WingTooltipLocalization for the bound ability's name.
        /// Only the four status-effect descriptions pass through Lines. Item descriptions,
        /// se_nidhogg_bound_desc and both messages are stored as given, so a tilde in them would
        /// stay visible.
        /// </summary>
        internal static Dictionary<string, string> For(string language)
        {
            // TryGetValue checks for the key and fetches the array in one lookup. A null language
            // makes it throw ArgumentNullException before this branch is reached. So the message
            // below is only built for a non-null name that is absent or differs in case, such as
            // english instead of English.
            if (!Translations.TryGetValue(language, out string[] table))
            {
                // Throwing here, before any other lookup, means WingIdentityLocalization.For and
                // WingTooltipLocalization are never called with a language this table lacks.
                // Register only passes keys taken from Translations, so it cannot reach this
                // throw. Other callers of For see KeyNotFoundException unless they catch it, and
                // the message names the rejected language.
                throw new KeyNotFoundException("Unsupported wing localization language: " + language);
            }

            // identity is indexed up to 10 below, so WingIdentityLocalization.For must return at
            // least eleven strings for every language listed in Translations. A shorter array throws
            // IndexOutOfRangeException while the dictionary is being built.
            string[] identity = WingIdentityLocalization.For(language);

            // The nidhogg keys read slots 4 to 7 of identity and the tyr keys slots 0 to 3 of
            // identity. The hraesvelgr keys read slots 0 to 3 of this file's own table, the
            // crimson_tar keys its slots 4 to 7.
            Dictionary<string, string> result = new Dictionary<string, string>
            {
                ["item_hraesvelgr_wings"] = table[0],
                ["item_hraesvelgr_wings_desc"] = table[1],

                ["se_hraesvelgr_wings"] = table[2],
                ["se_hraesvelgr_wings_desc"] = Lines(table[3]),

                ["item_nidhogg_wings"] = identity[4],
                ["item_nidhogg_wings_desc"] = identity[5],

                ["se_nidhogg_wings"] = identity[6],
                ["se_nidhogg_wings_desc"] = Lines(identity[7]),

                ["se_nidhogg_bound"] = WingTooltipLocalization.NidhoggAbilityName(language),
                ["se_nidhogg_bound_desc"] = identity[8],
                ["msg_nidhogg_requires_ground"] = identity[9],
                ["msg_nidhogg_requires_health"] = identity[10],
                ["item_crimson_tar_wings"] = table[4],
                ["item_crimson_tar_wings_desc"] = table[5],

                ["se_crimson_tar_wings"] = table[6],
                ["se_crimson_tar_wings_desc"] = Lines(table[7]),

                ["item_tyr_wings"] = identity[0],
                ["item_tyr_wings_desc"] = identity[1],

                ["se_tyr_wings"] = identity[2],
                ["se_tyr_wings_desc"] = Lines(identity[3])
            };

            // The tooltip strings are merged into result only after every identity and lore key
            // has been set. This lets that step see, and build on, the complete per-language
            // dictionary before it is returned and registered.
            WingTooltipLocalization.Add(result, language);

            // The returned dictionary is not kept anywhere in this class, so whatever the caller
            // does with it has no effect on later calls for the same language. In Register it is
            // passed straight to AddTranslation together with its language.
            return result;
        }

        /// <summary>
        /// Turns the tilde-separated effect lists used in the tables into one line per effect. For
        /// example, the English hraesvelgr status text has five segments split by four tildes, so
        /// it becomes five lines joined by four newline characters. The Russian text for the same
        /// slot has three segments and so yields three lines. A value without a tilde comes back
        /// with the same content, and a null value throws NullReferenceException.
        /// </summary>
        private static string Lines(string value)
        {
            // Replace swaps every tilde, not just the first. It returns a new string and leaves
            // the table entry untouched, so later calls for the same language still find the
            // tildes to convert.
            return value.Replace("~", "\n");
        }

        /// <summary>
        /// Gives each table entry a compact argument-list form. The params array the call creates
        /// is returned as is and holds the strings in call order. Every call yields its own array,
        /// so no two languages share storage. T takes no expected count, so it cannot notice a
        /// missing or extra string. The eight-slot layout holds only as long as each call lists
        /// exactly eight arguments in the order For reads them.
        /// </summary>
        private static string[] T(params string[] values)
        {
            // No copy is made, so the table stores exactly the array built for this call.
            return values;
        }
    }
}
