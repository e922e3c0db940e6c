/*
 * Holds every tooltip text for the wings in one fixed set of eight strings per language, chosen by
 * the exact language name. For builds that set, and Add copies it into a caller's dictionary under
 * fixed keys. NidhoggAbilityName returns a single entry from the same set. Several strings contain
 * composite-format slots such as {0} that other code fills. A language name with no case makes For
 * throw, and so Add and NidhoggAbilityName throw as well.
 */
using System.Collections.Generic;

namespace WingsOfTheForgottenGods.Localization
{
    /// <summary>
    /// All members are static and keep no state, so each call rebuilds its array from literals.
    /// </summary>
    internal static class WingTooltipLocalization
    {
        /// <summary>
        /// Writes eight entries into target through the indexer. If a key already exists, its value
        /// is overwritten rather than raising a duplicate-key error. Call it once per language
        /// table you fill.
        /// </summary>
        internal static void Add(Dictionary<string, string> target, string language)
        {
            // Throws KeyNotFoundException for an unknown or null language before any key is
            // written, so target is left unchanged.
            string[] tooltips = For(language);
            // Index 0 has three slots: {0} is the flight stamina percentage, {1} the wave radius
            // in metres, and {2} what the wave stuns.
            target["wfg_tooltip_hraesvelgr"] = tooltips[0];
            // Index 1 has two slots, {0} for the blade count and {1} for blade power as a
            // percentage.
            target["wfg_tooltip_tyr"] = tooltips[1];
            // Index 2 has four slots: {0} eitr, {1} life-steal percentage, {2} hold time in
            // seconds, and {3} what is bound.
            target["wfg_tooltip_nidhogg"] = tooltips[2];
            // Indices 3 to 6 hold plain labels for the four enemy tiers, from light to heavy, and
            // contain no format slots.
            target["wfg_enemy_tier_1"] = tooltips[3];
            target["wfg_enemy_tier_2"] = tooltips[4];
            target["wfg_enemy_tier_3"] = tooltips[5];
            target["wfg_enemy_tier_4"] = tooltips[6];
            // Index 7 is the ability name, and in each case it matches the orange-tagged heading
            // inside index 2.
            target["wfg_nidhogg_ability"] = tooltips[7];
        }

        /// <summary>
        /// Builds the whole eight-string array and then keeps only index 7. It throws for unknown
        /// languages just as Add does.
        /// </summary>
        internal static string NidhoggAbilityName(string language)
        {
            return For(language)[7];
        }

        /// <summary>
        /// Each case must pass exactly eight strings in the order that Add reads them. With fewer,
        /// Add fails with an index error, and an entry in the wrong position ends up under the
        /// wrong key.
        /// </summary>
        internal static string[] For(string language)
        {
            // Matching is exact and case-sensitive on the full name, so a name such as "english"
            // or "Portuguese" with no suffix falls through to the default and throws.
            switch (language)
            {
                // Serves as the reference layout. The aerial-combat figure of -80% is written
                // literally, not passed in, so changing it means editing every case below.
                case "English": return V(
                    "Following wind~Flight stamina cost: -{0}%~Aerial combat stamina cost: -80%~~<color=orange>Hraesvelgr's Wingbeat</color>~Wave radius: {1} m~Stuns: {2}",
                    "<color=orange>Blades of Tyr</color>~Blades: {0}~Blade power: {1}%",
                    "Kindred of tar~Living tar immunity~Eitr: +{0}~Life stealing power: +{1}%~~<color=orange>Tentacles of the Abyss</color>~Maximum hold: {2} s~Securely binds: {3}",
                    "light enemies", "ordinary enemies", "strong enemies", "heavy enemies", "Tentacles of the Abyss");
                // Uses the same slots as English, with "m" for metres and "s" for seconds.
                case "Swedish": return V(
                    "Medvind~Uthållighetskostnad under flygning: -{0}%~Uthållighetskostnad i luftstrid: -80%~~<color=orange>Hräsvelgs vingslag</color>~Vågradie: {1} m~Bedövar: {2}",
                    "<color=orange>Tyrs klingor</color>~Antal klingor: {0}~Klingkraft: {1}%",
                    "Tjärans frände~Immun mot levande tjära~Eitr: +{0}~Livsstöldens kraft: +{1}%~~<color=orange>Avgrundens tentakler</color>~Maximal fasthållning: {2} s~Håller säkert: {3}",
                    "lätta fiender", "vanliga fiender", "starka fiender", "tunga fiender", "Avgrundens tentakler");
                // Puts a space before each colon, following French typography, and keeps the same
                // slot numbers.
                case "French": return V(
                    "Vent arrière~Coût d'endurance en vol : -{0}%~Coût d'endurance en combat aérien : -80%~~<color=orange>Battement de Hræsvelgr</color>~Rayon de l'onde : {1} m~Étourdit : {2}",
                    "<color=orange>Lames de Tyr</color>~Nombre de lames : {0}~Puissance des lames : {1}%",
                    "Parenté du goudron~Immunité au goudron vivant~Eitr : +{0}~Puissance du vol de vie : +{1}%~~<color=orange>Tentacules de l'Abîme</color>~Entrave maximale : {2} s~Entrave fermement : {3}",
                    "ennemis légers", "ennemis ordinaires", "ennemis puissants", "ennemis lourds", "Tentacules de l'Abîme");
                // Uses the English slot layout unchanged, with a unit "m" after {1} and "s" after
                // {2}.
                case "Italian": return V(
                    "Vento in coda~Costo vigore in volo: -{0}%~Costo vigore nel combattimento aereo: -80%~~<color=orange>Battito di Hræsvelgr</color>~Raggio dell'onda: {1} m~Stordisce: {2}",
                    "<color=orange>Lame di Tyr</color>~Numero di lame: {0}~Potenza delle lame: {1}%",
                    "Stirpe del catrame~Immunità al catrame vivente~Eitr: +{0}~Potenza del furto vitale: +{1}%~~<color=orange>Tentacoli dell'Abisso</color>~Presa massima: {2} s~Trattiene saldamente: {3}",
                    "nemici leggeri", "nemici comuni", "nemici forti", "nemici pesanti", "Tentacoli dell'Abisso");
                // Keeps the English order of slots and units, with the ability name "Tentakel des
                // Abgrunds" at index 7.
                case "German": return V(
                    "Rückenwind~Ausdauerkosten im Flug: -{0}%~Ausdauerkosten im Luftkampf: -80%~~<color=orange>Hræsvelgrs Flügelschlag</color>~Wellenradius: {1} m~Betäubt: {2}",
                    "<color=orange>Tyrs Klingen</color>~Klingenanzahl: {0}~Klingenstärke: {1}%",
                    "Sippe des Teers~Immun gegen lebenden Teer~Eitr: +{0}~Stärke des Lebensraubs: +{1}%~~<color=orange>Tentakel des Abgrunds</color>~Maximale Fesselzeit: {2} s~Fesselt sicher: {3}",
                    "leichte Gegner", "gewöhnliche Gegner", "starke Gegner", "schwere Gegner", "Tentakel des Abgrunds");
                // Uses the same slots, and the text at index 7 repeats the heading inside index 2.
                case "Spanish": return V(
                    "Viento a favor~Coste de aguante en vuelo: -{0}%~Coste de aguante en combate aéreo: -80%~~<color=orange>Aleteo de Hræsvelgr</color>~Radio de la onda: {1} m~Aturde: {2}",
                    "<color=orange>Hojas de Tyr</color>~Cantidad de hojas: {0}~Potencia de las hojas: {1}%",
                    "Estirpe del alquitrán~Inmunidad al alquitrán viviente~Eitr: +{0}~Poder de robo de vida: +{1}%~~<color=orange>Tentáculos del Abismo</color>~Sujeción máxima: {2} s~Sujeta con firmeza: {3}",
                    "enemigos ligeros", "enemigos comunes", "enemigos fuertes", "enemigos pesados", "Tentáculos del Abismo");
                // Writes its units in Cyrillic, "м" after the radius and "с" after the hold time.
                case "Russian": return V(
                    "Попутный ветер~Расход выносливости в полёте: -{0}%~Расход выносливости в воздушном бою: -80%~~<color=orange>Взмах Хресвельга</color>~Радиус воздушной волны: {1} м~Оглушает: {2}",
                    "<color=orange>Клинки Тюра</color>~Количество клинков: {0}~Сила клинков: {1}%",
                    "Родство с дёгтем~Невосприимчивость к живому дёгтю~Запас эйтра: +{0}~Сила похищения жизни: +{1}%~~<color=orange>Щупальца Бездны</color>~Максимальное удержание: {2} с~Надёжно сковывают: {3}",
                    "лёгких врагов", "обычных врагов", "сильных врагов", "тяжёлых врагов", "Щупальца Бездны");
                // Uses the Latin units "m" and "s" and the same four-slot layout for index 2.
                case "Romanian": return V(
                    "Vânt din spate~Consum de rezistență în zbor: -{0}%~Consum de rezistență în lupta aeriană: -80%~~<color=orange>Bătaia aripilor lui Hræsvelgr</color>~Raza undei: {1} m~Amețește: {2}",
                    "<color=orange>Lamele lui Tyr</color>~Număr de lame: {0}~Puterea lamelor: {1}%",
                    "Rudenie cu gudronul~Imunitate la gudron viu~Eitr: +{0}~Puterea furtului de viață: +{1}%~~<color=orange>Tentaculele Abisului</color>~Imobilizare maximă: {2} s~Imobilizează sigur: {3}",
                    "inamici ușori", "inamici obișnuiți", "inamici puternici", "inamici grei", "Tentaculele Abisului");
                // Cyrillic text with the Latin units "m" and "s". Its aerial-combat line leaves
                // out the word for stamina but keeps the literal -80%.
                case "Bulgarian": return V(
                    "Попътен вятър~Разход на издръжливост при полет: -{0}%~Разход в въздушен бой: -80%~~<color=orange>Замахът на Хресвелгр</color>~Радиус на вълната: {1} m~Зашеметява: {2}",
                    "<color=orange>Остриетата на Тюр</color>~Брой остриета: {0}~Сила на остриетата: {1}%",
                    "Родство с катрана~Имунитет към жив катран~Ейтр: +{0}~Сила на кражбата на живот: +{1}%~~<color=orange>Пипала на Бездната</color>~Максимално задържане: {2} s~Надеждно сковава: {3}",
                    "леки врагове", "обикновени врагове", "силни врагове", "тежки врагове", "Пипала на Бездната");
                // Cyrillic text with Latin units, laid out like the Bulgarian case and using the
                // same slot numbers.
                case "Macedonian": return V(
                    "Поволен ветер~Трошок на издржливост во лет: -{0}%~Трошок во воздушна борба: -80%~~<color=orange>Замавот на Хресвелгр</color>~Радиус на бранот: {1} m~Зашеметува: {2}",
                    "<color=orange>Сечилата на Тир</color>~Број на сечила: {0}~Сила на сечилата: {1}%",
                    "Сродство со катранот~Имунитет на жив катран~Еитр: +{0}~Сила на крадење живот: +{1}%~~<color=orange>Пипала на Бездната</color>~Најдолго задржување: {2} s~Сигурно врзува: {3}",
                    "лесни непријатели", "обични непријатели", "силни непријатели", "тешки непријатели", "Пипала на Бездната");
                // Keeps the English slot order, with "m" after the radius and "s" after the hold
                // time.
                case "Finnish": return V(
                    "Myötätuuli~Kestävyyden kulutus lennossa: -{0}%~Kestävyyden kulutus ilmataistelussa: -80%~~<color=orange>Hræsvelgrin siivenisku</color>~Aallon säde: {1} m~Tainnuttaa: {2}",
                    "<color=orange>Tyrin terät</color>~Terien määrä: {0}~Terien voima: {1}%",
                    "Tervan sukulainen~Elävän tervan vastustus~Eitr: +{0}~Elämänryöstön voima: +{1}%~~<color=orange>Syvyyden lonkerot</color>~Pisin sidonta: {2} s~Sitoo varmasti: {3}",
                    "kevyet viholliset", "tavalliset viholliset", "vahvat viholliset", "raskaat viholliset", "Syvyyden lonkerot");
                // Has the same structure as the Norwegian case, which follows, with small
                // differences in wording.
                case "Danish": return V(
                    "Medvind~Udholdenhedsforbrug i flyvning: -{0}%~Udholdenhedsforbrug i luftkamp: -80%~~<color=orange>Hræsvelgrs vingeslag</color>~Bølgeradius: {1} m~Bedøver: {2}",
                    "<color=orange>Tyrs klinger</color>~Antal klinger: {0}~Klingestyrke: {1}%",
                    "Slægt med tjæren~Immunitet mod levende tjære~Eitr: +{0}~Livstyveriets styrke: +{1}%~~<color=orange>Afgrundens tentakler</color>~Maksimal fastholdelse: {2} s~Fastholder sikkert: {3}",
                    "lette fjender", "almindelige fjender", "stærke fjender", "tunge fjender", "Afgrundens tentakler");
                // Uses the same slots and units as Danish, with index 7 set to "Avgrunnens
                // tentakler".
                case "Norwegian": return V(
                    "Medvind~Utholdenhetskostnad i flyvning: -{0}%~Utholdenhetskostnad i luftkamp: -80%~~<color=orange>Hræsvelgrs vingeslag</color>~Bølgeradius: {1} m~Bedøver: {2}",
                    "<color=orange>Tyrs klinger</color>~Antall klinger: {0}~Klingestyrke: {1}%",
                    "Slekt med tjæren~Immun mot levende tjære~Eitr: +{0}~Livstyveriets styrke: +{1}%~~<color=orange>Avgrunnens tentakler</color>~Maksimal binding: {2} s~Binder sikkert: {3}",
                    "lette fiender", "vanlige fiender", "sterke fiender", "tunge fiender", "Avgrunnens tentakler");
                // Keeps the same slots, with "m" and "s" as units.
                case "Icelandic": return V(
                    "Meðvindur~Þolkostnaður í flugi: -{0}%~Þolkostnaður í loftbardaga: -80%~~<color=orange>Vængjaslag Hræsvelgs</color>~Radíus bylgju: {1} m~Ruglar: {2}",
                    "<color=orange>Eggjar Týs</color>~Fjöldi eggja: {0}~Afl eggja: {1}%",
                    "Skyldleiki við tjöru~Ónæmi fyrir lifandi tjöru~Eitr: +{0}~Afl lífsstuldar: +{1}%~~<color=orange>Fálmar hyldýpisins</color>~Hámarksbinding: {2} s~Bindur örugglega: {3}",
                    "létta óvini", "venjulega óvini", "sterka óvini", "þunga óvini", "Fálmar hyldýpisins");
                // Marks seconds with "sn" instead of "s".
                case "Turkish": return V(
                    "Arka rüzgâr~Uçuş dayanıklılık maliyeti: -{0}%~Hava savaşı dayanıklılık maliyeti: -80%~~<color=orange>Hræsvelgr'in kanat darbesi</color>~Dalga yarıçapı: {1} m~Sersemletir: {2}",
                    "<color=orange>Tyr'in Bıçakları</color>~Bıçak sayısı: {0}~Bıçak gücü: {1}%",
                    "Katran soyu~Canlı katrana bağışıklık~Eitr: +{0}~Can çalma gücü: +{1}%~~<color=orange>Uçurumun Dokunaçları</color>~Azami tutma: {2} sn~Sağlamca bağlar: {3}",
                    "hafif düşmanları", "normal düşmanları", "güçlü düşmanları", "ağır düşmanları", "Uçurumun Dokunaçları");
                // Keeps the English slot order, with Latin units.
                case "Lithuanian": return V(
                    "Pavėjis~Ištvermės sąnaudos skrendant: -{0}%~Ištvermės sąnaudos oro kovoje: -80%~~<color=orange>Hræsvelgro sparnų mostas</color>~Bangos spindulys: {1} m~Apsvaigina: {2}",
                    "<color=orange>Tyro ašmenys</color>~Ašmenų skaičius: {0}~Ašmenų galia: {1}%",
                    "Deguto giminaitis~Atsparumas gyvam degutui~Eitr: +{0}~Gyvybės vagystės galia: +{1}%~~<color=orange>Bedugnės čiuptuvai</color>~Ilgiausias sulaikymas: {2} s~Patikimai sukausto: {3}",
                    "lengvus priešus", "įprastus priešus", "stiprius priešus", "sunkius priešus", "Bedugnės čiuptuvai");
                // Keeps the same slots and units, and the tier labels use a different grammatical
                // form from the Slovak case.
                case "Czech": return V(
                    "Vítr v zádech~Spotřeba výdrže za letu: -{0}%~Spotřeba výdrže ve vzdušném boji: -80%~~<color=orange>Úder křídel Hræsvelgra</color>~Dosah vlny: {1} m~Omráčí: {2}",
                    "<color=orange>Tyrovy čepele</color>~Počet čepelí: {0}~Síla čepelí: {1}%",
                    "Spříznění s dehtem~Imunita vůči živému dehtu~Eitr: +{0}~Síla krádeže života: +{1}%~~<color=orange>Chapadla Propasti</color>~Nejdelší sevření: {2} s~Pevně spoutá: {3}",
                    "lehké nepřátele", "běžné nepřátele", "silné nepřátele", "těžké nepřátele", "Chapadla Propasti");
                // Marks seconds with "mp", and index 7 begins with the article "A".
                case "Hungarian": return V(
                    "Hátszél~Repülési állóképesség-költség: -{0}%~Légi harci állóképesség-költség: -80%~~<color=orange>Hræsvelgr szárnycsapása</color>~Hullámsugár: {1} m~Elkábít: {2}",
                    "<color=orange>Tyr pengéi</color>~Pengék száma: {0}~Pengék ereje: {1}%",
                    "Kátrányrokonság~Immunitás az élő kátrányra~Eitr: +{0}~Életlopás ereje: +{1}%~~<color=orange>A Mélység csápjai</color>~Leghosszabb kötés: {2} mp~Biztosan megköt: {3}",
                    "könnyű ellenfeleket", "átlagos ellenfeleket", "erős ellenfeleket", "nehéz ellenfeleket", "A Mélység csápjai");
                // Has the same layout as Czech, with "m" and "s" as units.
                case "Slovak": return V(
                    "Vietor v chrbte~Spotreba výdrže počas letu: -{0}%~Spotreba výdrže vo vzdušnom boji: -80%~~<color=orange>Úder krídel Hræsvelgra</color>~Polomer vlny: {1} m~Omráči: {2}",
                    "<color=orange>Tyrove čepele</color>~Počet čepelí: {0}~Sila čepelí: {1}%",
                    "Spriaznenosť s dechtom~Imunita voči živému dechtu~Eitr: +{0}~Sila krádeže života: +{1}%~~<color=orange>Chápadlá Priepasti</color>~Najdlhšie zovretie: {2} s~Pevne spúta: {3}",
                    "ľahkých nepriateľov", "bežných nepriateľov", "silných nepriateľov", "ťažkých nepriateľov", "Chápadlá Priepasti");
                // Keeps the same slots and the literal -80%, with Latin units.
                case "Polish": return V(
                    "Wiatr w plecy~Koszt wytrzymałości w locie: -{0}%~Koszt wytrzymałości w walce powietrznej: -80%~~<color=orange>Uderzenie skrzydeł Hræsvelgra</color>~Promień fali: {1} m~Ogłusza: {2}",
                    "<color=orange>Ostrza Tyra</color>~Liczba ostrzy: {0}~Siła ostrzy: {1}%",
                    "Pokrewieństwo ze smołą~Odporność na żywą smołę~Eitr: +{0}~Siła kradzieży życia: +{1}%~~<color=orange>Macki Otchłani</color>~Maksymalne związanie: {2} s~Pewnie wiąże: {3}",
                    "lekkich wrogów", "zwykłych wrogów", "silnych wrogów", "ciężkich wrogów", "Macki Otchłani");
                // Keeps the English slot order, with the ability name "Tentakels van de Afgrond"
                // at index 7.
                case "Dutch": return V(
                    "Rugwind~Uithoudingskosten tijdens vliegen: -{0}%~Uithoudingskosten in luchtgevecht: -80%~~<color=orange>Vleugelslag van Hræsvelgr</color>~Golfstraal: {1} m~Verdooft: {2}",
                    "<color=orange>Messen van Tyr</color>~Aantal messen: {0}~Meskracht: {1}%",
                    "Verwant aan teer~Immuun voor levende teer~Eitr: +{0}~Kracht van levensroof: +{1}%~~<color=orange>Tentakels van de Afgrond</color>~Maximale greep: {2} s~Bindt stevig: {3}",
                    "lichte vijanden", "gewone vijanden", "sterke vijanden", "zware vijanden", "Tentakels van de Afgrond");
                // Has a separate case from the Brazilian variant, so each needs its own edits. Its
                // aerial-combat line leaves out the stamina word.
                case "Portuguese_European": return V(
                    "Vento de cauda~Custo de resistência em voo: -{0}%~Custo em combate aéreo: -80%~~<color=orange>Batida de Hræsvelgr</color>~Raio da onda: {1} m~Atordoa: {2}",
                    "<color=orange>Lâminas de Tyr</color>~Número de lâminas: {0}~Força das lâminas: {1}%",
                    "Afinidade com alcatrão~Imunidade ao alcatrão vivo~Eitr: +{0}~Força do roubo de vida: +{1}%~~<color=orange>Tentáculos do Abismo</color>~Imobilização máxima: {2} s~Prende com firmeza: {3}",
                    "inimigos leves", "inimigos comuns", "inimigos fortes", "inimigos pesados", "Tentáculos do Abismo");
                // Differs from the European case only in a few words; the slots and the order of
                // entries are the same.
                case "Portuguese_Brazilian": return V(
                    "Vento de cauda~Custo de vigor em voo: -{0}%~Custo em combate aéreo: -80%~~<color=orange>Batida de Hræsvelgr</color>~Raio da onda: {1} m~Atordoa: {2}",
                    "<color=orange>Lâminas de Tyr</color>~Quantidade de lâminas: {0}~Força das lâminas: {1}%",
                    "Afinidade com piche~Imunidade ao piche vivo~Eitr: +{0}~Força do roubo de vida: +{1}%~~<color=orange>Tentáculos do Abismo</color>~Imobilização máxima: {2} s~Prende com firmeza: {3}",
                    "inimigos leves", "inimigos comuns", "inimigos fortes", "inimigos pesados", "Tentáculos do Abismo");
                // Uses full-width colons, with "米" after the radius and "秒" after the hold time.
                case "Chinese": return V(
                    "顺风~飞行耐力消耗：-{0}%~空战耐力消耗：-80%~~<color=orange>赫拉斯瓦尔格振翼</color>~冲击波半径：{1} 米~击晕：{2}",
                    "<color=orange>提尔之刃</color>~刀刃数量：{0}~刀刃威力：{1}%",
                    "焦油亲和~免疫活焦油~埃达：+{0}~生命窃取强度：+{1}%~~<color=orange>深渊触手</color>~最长束缚：{2} 秒~稳定束缚：{3}",
                    "轻型敌人", "普通敌人", "强壮敌人", "重型敌人", "深渊触手");
                // Has the same structure as the Simplified Chinese case, written in traditional
                // characters, with the same units and slots.
                case "Chinese_Trad": return V(
                    "順風~飛行耐力消耗：-{0}%~空戰耐力消耗：-80%~~<color=orange>赫拉斯瓦爾格振翼</color>~衝擊波半徑：{1} 米~擊暈：{2}",
                    "<color=orange>提爾之刃</color>~刀刃數量：{0}~刀刃威力：{1}%",
                    "焦油親和~免疫活焦油~埃達：+{0}~生命竊取強度：+{1}%~~<color=orange>深淵觸手</color>~最長束縛：{2} 秒~穩定束縛：{3}",
                    "輕型敵人", "普通敵人", "強壯敵人", "重型敵人", "深淵觸手");
                // Uses full-width colons, with "m" after the radius and "秒" after the hold time.
                case "Japanese": return V(
                    "追い風~飛行中のスタミナ消費：-{0}%~空中戦のスタミナ消費：-80%~~<color=orange>フレースヴェルグの羽ばたき</color>~衝撃波の半径：{1} m~よろめかせる：{2}",
                    "<color=orange>テュールの刃</color>~刃の数：{0}~刃の威力：{1}%",
                    "タールの同族~生きたタールを無効化~エイトル：+{0}~生命吸収の力：+{1}%~~<color=orange>深淵の触手</color>~最大拘束時間：{2} 秒~確実に拘束：{3}",
                    "軽い敵", "通常の敵", "強い敵", "重い敵", "深淵の触手");
                // Attaches the seconds unit directly to {2} with no space, as in "{2}초".
                case "Korean": return V(
                    "순풍~비행 스태미나 소모: -{0}%~공중전 스태미나 소모: -80%~~<color=orange>흐레스벨그의 날갯짓</color>~충격파 반경: {1} m~기절: {2}",
                    "<color=orange>티르의 칼날</color>~칼날 수: {0}~칼날 위력: {1}%",
                    "타르의 동족~살아 있는 타르 면역~에이트르: +{0}~생명력 흡수 위력: +{1}%~~<color=orange>심연의 촉수</color>~최대 속박: {2}초~확실히 속박: {3}",
                    "가벼운 적", "보통 적", "강한 적", "무거운 적", "심연의 촉수");
                // Devanagari text, with "मी" after the radius and "से" after the hold time.
                case "Hindi": return V(
                    "अनुकूल हवा~उड़ान सहनशक्ति खर्च: -{0}%~हवाई युद्ध सहनशक्ति खर्च: -80%~~<color=orange>ह्रेसवेल्ग्र का पंख-प्रहार</color>~लहर की त्रिज्या: {1} मी~स्तब्ध करता है: {2}",
                    "<color=orange>ट्यूर के ब्लेड</color>~ब्लेडों की संख्या: {0}~ब्लेड शक्ति: {1}%",
                    "टार से नाता~जीवित टार से प्रतिरक्षा~एइत्र: +{0}~जीवन चोरी की शक्ति: +{1}%~~<color=orange>अथाह गहराई के स्पर्शक</color>~अधिकतम बंधन: {2} से~मज़बूती से बाँधता है: {3}",
                    "हल्के शत्रु", "सामान्य शत्रु", "शक्तिशाली शत्रु", "भारी शत्रु", "अथाह गहराई के स्पर्शक");
                // Thai text that keeps the names Hræsvelgr and Tyr in Latin letters, with "ม." and
                // "วิ" as units.
                case "Thai": return V(
                    "ลมส่งท้าย~ใช้ความอึดขณะบิน: -{0}%~ใช้ความอึดในการต่อสู้กลางอากาศ: -80%~~<color=orange>แรงกระพือปีกของ Hræsvelgr</color>~รัศมีคลื่น: {1} ม.~ทำให้มึนงง: {2}",
                    "<color=orange>คมดาบแห่ง Tyr</color>~จำนวนคมดาบ: {0}~พลังคมดาบ: {1}%",
                    "เครือญาติแห่งทาร์~ต้านทานทาร์มีชีวิต~เอเทอร์: +{0}~พลังดูดชีวิต: +{1}%~~<color=orange>หนวดแห่งห้วงลึก</color>~จับได้นานสุด: {2} วิ~พันธนาการมั่นคง: {3}",
                    "ศัตรูเบา", "ศัตรูทั่วไป", "ศัตรูแข็งแกร่ง", "ศัตรูหนัก", "หนวดแห่งห้วงลึก");
                // Carries the same eight strings as the English case, character for character.
                case "Abenaki": return V(
                    "Following wind~Flight stamina cost: -{0}%~Aerial combat stamina cost: -80%~~<color=orange>Hraesvelgr's Wingbeat</color>~Wave radius: {1} m~Stuns: {2}",
                    "<color=orange>Blades of Tyr</color>~Blades: {0}~Blade power: {1}%",
                    "Kindred of tar~Living tar immunity~Eitr: +{0}~Life stealing power: +{1}%~~<color=orange>Tentacles of the Abyss</color>~Maximum hold: {2} s~Securely binds: {3}",
                    "light enemies", "ordinary enemies", "strong enemies", "heavy enemies", "Tentacles of the Abyss");
                // Keeps the same slots and the Latin units, and its aerial-combat line leaves out
                // the stamina word.
                case "Croatian": return V(
                    "Vjetar u leđa~Potrošnja izdržljivosti u letu: -{0}%~Potrošnja u zračnoj borbi: -80%~~<color=orange>Zamah Hræsvelgra</color>~Polumjer vala: {1} m~Omamljuje: {2}",
                    "<color=orange>Týrove oštrice</color>~Broj oštrica: {0}~Snaga oštrica: {1}%",
                    "Srodstvo s katranom~Otpornost na živi katran~Eitr: +{0}~Snaga krađe života: +{1}%~~<color=orange>Pipci Bezdana</color>~Najduže vezivanje: {2} s~Sigurno sputava: {3}",
                    "lake neprijatelje", "obične neprijatelje", "snažne neprijatelje", "teške neprijatelje", "Pipci Bezdana");
                // Georgian text, with "მ" after the radius and "წმ" after the hold time.
                case "Georgian": return V(
                    "ზურგის ქარი~ფრენის გამძლეობის ხარჯი: -{0}%~საჰაერო ბრძოლის ხარჯი: -80%~~<color=orange>ჰრესველგრის ფრთის მოქნევა</color>~ტალღის რადიუსი: {1} მ~აბარბაცებს: {2}",
                    "<color=orange>ტირის პირები</color>~პირების რაოდენობა: {0}~პირების ძალა: {1}%",
                    "კუპრის ნათესაობა~ცოცხალი კუპრის იმუნიტეტი~ეიტრი: +{0}~სიცოცხლის მოპარვის ძალა: +{1}%~~<color=orange>უფსკრულის საცეცები</color>~მაქსიმალური შებოჭვა: {2} წმ~მტკიცედ ბოჭავს: {3}",
                    "მსუბუქ მტრებს", "ჩვეულებრივ მტრებს", "ძლიერ მტრებს", "მძიმე მტრებს", "უფსკრულის საცეცები");
                // Uses the Latin "m" for the radius and "δ" for seconds.
                case "Greek": return V(
                    "Ούριος άνεμος~Κόστος αντοχής σε πτήση: -{0}%~Κόστος αντοχής σε εναέρια μάχη: -80%~~<color=orange>Χτύπημα φτερών του Hræsvelgr</color>~Ακτίνα κύματος: {1} m~Ζαλίζει: {2}",
                    "<color=orange>Λεπίδες του Tyr</color>~Αριθμός λεπίδων: {0}~Ισχύς λεπίδων: {1}%",
                    "Συγγένεια με την πίσσα~Ανοσία στη ζωντανή πίσσα~Eitr: +{0}~Ισχύς κλοπής ζωής: +{1}%~~<color=orange>Πλοκάμια της Αβύσσου</color>~Μέγιστη δέσμευση: {2} δ~Δένει σταθερά: {3}",
                    "ελαφρούς εχθρούς", "κοινούς εχθρούς", "ισχυρούς εχθρούς", "βαρείς εχθρούς", "Πλοκάμια της Αβύσσου");
                // Cyrillic text with the Latin units "m" and "s", laid out like the Croatian case.
                case "Serbian": return V(
                    "Ветар у леђа~Потрошња издржљивости у лету: -{0}%~Потрошња у ваздушној борби: -80%~~<color=orange>Замах Хресвелгра</color>~Полупречник таласа: {1} m~Омамљује: {2}",
                    "<color=orange>Тирове оштрице</color>~Број оштрица: {0}~Снага оштрица: {1}%",
                    "Сродство с катраном~Имунитет на живи катран~Еитр: +{0}~Снага крађе живота: +{1}%~~<color=orange>Пипци Бездана</color>~Најдуже везивање: {2} s~Сигурно спутава: {3}",
                    "лаке непријатеље", "обичне непријатеље", "снажне непријатеље", "тешке непријатеље", "Пипци Бездана");
                // Uses the Cyrillic units "м" and "с", as the Russian case does, with the same
                // slot order.
                case "Ukrainian": return V(
                    "Попутний вітер~Витрата витривалості в польоті: -{0}%~Витрата в повітряному бою: -80%~~<color=orange>Помах Хресвельґра</color>~Радіус повітряної хвилі: {1} м~Приголомшує: {2}",
                    "<color=orange>Клинки Тюра</color>~Кількість клинків: {0}~Сила клинків: {1}%",
                    "Спорідненість із дьогтем~Несприйнятливість до живого дьогтю~Запас еитру: +{0}~Сила викрадення життя: +{1}%~~<color=orange>Щупальця Безодні</color>~Найдовше утримання: {2} с~Надійно сковують: {3}",
                    "легких ворогів", "звичайних ворогів", "сильних ворогів", "важких ворогів", "Щупальця Безодні");
                // Keeps the same slots and the Latin units, with "Eitrs" spelled with a trailing
                // "s".
                case "Latvian": return V(
                    "Ceļavējš~Izturības patēriņš lidojumā: -{0}%~Izturības patēriņš gaisa kaujā: -80%~~<color=orange>Hræsvelgra spārnu vēziens</color>~Viļņa rādiuss: {1} m~Apdullina: {2}",
                    "<color=orange>Tīra asmeņi</color>~Asmeņu skaits: {0}~Asmeņu spēks: {1}%",
                    "Radniecība ar darvu~Imunitāte pret dzīvo darvu~Eitrs: +{0}~Dzīvības zagšanas spēks: +{1}%~~<color=orange>Bezdibeņa taustekļi</color>~Ilgākā saistīšana: {2} s~Droši sasaista: {3}",
                    "vieglus ienaidniekus", "parastus ienaidniekus", "spēcīgus ienaidniekus", "smagus ienaidniekus", "Bezdibeņa taustekļi");
                // Any other name, including null, ends here. Concatenating null yields an empty
                // name in the exception message.
                default: throw new KeyNotFoundException("Unsupported wing localization language: " + language);
            }
        }

        /// <summary>
        /// Returns the params array unchanged, which lets each case list its eight strings inline.
        /// Each call to For therefore builds a new array.
        /// </summary>
        private static string[] V(params string[] values)
        {
            return values;
        }
    }
}
