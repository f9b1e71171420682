/*
 * Each public method returns a fixed string: an opening angle bracket, the word Localization, a
 * colon, the number from the method's name, and a closing angle bracket. The methods take no
 * arguments, read no fields and keep no state, so a call always gives the same result and calls
 * can happen in any order. No method takes a number and looks a token up, so a caller picks a text
 * by naming its method. That means only the declared numbers can be reached, and calling an
 * undeclared one fails to compile. The tokens use the same bracketed format as the named tokens in
 * L10nLTK. The difference is that these carry a bare number after the colon where L10nLTK carries
 * a holder and member name.
 */
namespace Localization
{
    /// <summary>
    /// The editor's string table. The product kept its strings here in hidden form; that data is not
    /// part of this repository, so each entry returns a fixed opaque token made from the table and
    /// its number instead of the text.
    /// </summary>
    public static class StringTable
    {
        /// <summary>
        /// The result is a string literal, so it is never null or empty and callers need no null
        /// check. C# interns literals, so repeated calls return the same instance and reference
        /// equality holds between them. With a one-digit number the token is 16 characters long: 14
        /// for the bracket, the word and the colon, one for the digit and one for the closing
        /// bracket.
        /// </summary>
        public static string GetString0() => "<Localization:0>";

        /// <summary>
        /// In every method here, the number inside the token equals the number at the end of the
        /// method name. A maintainer who adds an entry must keep the two equal, because nothing
        /// checks the match at compile time or at run time.
        /// </summary>
        public static string GetString1() => "<Localization:1>";

        public static string GetString2() => "<Localization:2>";

        public static string GetString3() => "<Localization:3>";

        public static string GetString4() => "<Localization:4>";

        public static string GetString5() => "<Localization:5>";

        public static string GetString6() => "<Localization:6>";

        public static string GetString7() => "<Localization:7>";

        public static string GetString8() => "<Localization:8>";

        public static string GetString9() => "<Localization:9>";

        /// <summary>
        /// This is the first two-digit token, 17 characters long. Ordinal string order does not
        /// follow numeric order. Comparing "&lt;Localization:10&gt;" with "&lt;Localization:1&gt;",
        /// both agree up to the digit 1. The next characters are '0' (code 48) and '&gt;' (code
        /// 62), so the token for 10 sorts before the token for 1. Sort by the parsed number if
        /// numeric order matters.
        /// </summary>
        public static string GetString10() => "<Localization:10>";

        public static string GetString11() => "<Localization:11>";

        public static string GetString12() => "<Localization:12>";

        public static string GetString13() => "<Localization:13>";

        public static string GetString14() => "<Localization:14>";

        /// <summary>
        /// For any token, the number starts at index 14 and ends just before the last character.
        /// Here the length is 17, so Substring(14, 17 - 15) gives "15". The same arithmetic works
        /// for every length in this class.
        /// </summary>
        public static string GetString15() => "<Localization:15>";

        public static string GetString16() => "<Localization:16>";

        public static string GetString17() => "<Localization:17>";

        public static string GetString18() => "<Localization:18>";

        public static string GetString19() => "<Localization:19>";

        public static string GetString20() => "<Localization:20>";

        public static string GetString21() => "<Localization:21>";

        public static string GetString22() => "<Localization:22>";

        public static string GetString23() => "<Localization:23>";

        public static string GetString24() => "<Localization:24>";

        public static string GetString25() => "<Localization:25>";

        /// <summary>
        /// The declared numbers jump from 25 to 30, so no method here returns a token for 26
        /// through 29. Only the declared methods produce tokens.
        /// </summary>
        public static string GetString30() => "<Localization:30>";

        /// <summary>
        /// The sequence jumps again here, from 30 to 37. Code that loops over a numeric range and
        /// builds method names from it would reach numbers that have no method.
        /// </summary>
        public static string GetString37() => "<Localization:37>";

        public static string GetString38() => "<Localization:38>";

        public static string GetString39() => "<Localization:39>";

        public static string GetString40() => "<Localization:40>";

        public static string GetString41() => "<Localization:41>";

        public static string GetString42() => "<Localization:42>";

        public static string GetString43() => "<Localization:43>";

        public static string GetString44() => "<Localization:44>";

        public static string GetString45() => "<Localization:45>";

        public static string GetString46() => "<Localization:46>";

        public static string GetString47() => "<Localization:47>";

        public static string GetString48() => "<Localization:48>";

        public static string GetString49() => "<Localization:49>";

        public static string GetString50() => "<Localization:50>";

        public static string GetString51() => "<Localization:51>";

        /// <summary>
        /// After 51 the next declared number is 53, and after 53 it is 55. Every token still
        /// differs from every other, because no two declared numbers are equal and each token
        /// carries its own number.
        /// </summary>
        public static string GetString53() => "<Localization:53>";

        public static string GetString55() => "<Localization:55>";

        public static string GetString56() => "<Localization:56>";

        public static string GetString58() => "<Localization:58>";

        public static string GetString59() => "<Localization:59>";

        public static string GetString60() => "<Localization:60>";

        /// <summary>
        /// The next entries after 60 are 68, then 78 and 79, then 82. Gaps of different sizes sit
        /// between runs of consecutive numbers.
        /// </summary>
        public static string GetString68() => "<Localization:68>";

        public static string GetString78() => "<Localization:78>";

        public static string GetString79() => "<Localization:79>";

        public static string GetString82() => "<Localization:82>";

        public static string GetString83() => "<Localization:83>";

        public static string GetString84() => "<Localization:84>";

        public static string GetString85() => "<Localization:85>";

        public static string GetString86() => "<Localization:86>";

        public static string GetString87() => "<Localization:87>";

        public static string GetString88() => "<Localization:88>";

        public static string GetString89() => "<Localization:89>";

        public static string GetString90() => "<Localization:90>";

        public static string GetString91() => "<Localization:91>";

        public static string GetString92() => "<Localization:92>";

        public static string GetString93() => "<Localization:93>";

        public static string GetString94() => "<Localization:94>";

        public static string GetString95() => "<Localization:95>";

        public static string GetString96() => "<Localization:96>";

        public static string GetString97() => "<Localization:97>";

        /// <summary>
        /// This is the first three-digit token. At 18 characters it is the longest form, since no
        /// number here has four digits. Every token is therefore 16, 17 or 18 characters long.
        /// </summary>
        public static string GetString101() => "<Localization:101>";

        public static string GetString106() => "<Localization:106>";

        /// <summary>
        /// Two tokens are equal exactly when their numbers are equal, so an ordinal comparison of
        /// the returned strings is enough to tell which entry a token came from.
        /// </summary>
        public static string GetString108() => "<Localization:108>";

        public static string GetString109() => "<Localization:109>";

        public static string GetString110() => "<Localization:110>";

        public static string GetString111() => "<Localization:111>";

        public static string GetString112() => "<Localization:112>";

        public static string GetString113() => "<Localization:113>";

        public static string GetString114() => "<Localization:114>";

        public static string GetString115() => "<Localization:115>";

        public static string GetString116() => "<Localization:116>";

        public static string GetString117() => "<Localization:117>";

        public static string GetString118() => "<Localization:118>";

        public static string GetString119() => "<Localization:119>";

        public static string GetString120() => "<Localization:120>";

        public static string GetString121() => "<Localization:121>";

        public static string GetString122() => "<Localization:122>";

        public static string GetString123() => "<Localization:123>";

        public static string GetString124() => "<Localization:124>";

        public static string GetString125() => "<Localization:125>";

        public static string GetString126() => "<Localization:126>";

        public static string GetString127() => "<Localization:127>";

        public static string GetString128() => "<Localization:128>";

        /// <summary>
        /// The declared numbers run up to 128 and resume at 130. Methods stay in ascending order of
        /// number throughout the class, so searching the file for a number finds its method in
        /// order.
        /// </summary>
        public static string GetString130() => "<Localization:130>";

        public static string GetString131() => "<Localization:131>";

        public static string GetString132() => "<Localization:132>";

        public static string GetString133() => "<Localization:133>";

        public static string GetString134() => "<Localization:134>";

        public static string GetString135() => "<Localization:135>";

        public static string GetString136() => "<Localization:136>";

        public static string GetString137() => "<Localization:137>";

        public static string GetString138() => "<Localization:138>";

        public static string GetString139() => "<Localization:139>";

        public static string GetString140() => "<Localization:140>";

        public static string GetString141() => "<Localization:141>";

        public static string GetString142() => "<Localization:142>";

        public static string GetString143() => "<Localization:143>";

        public static string GetString144() => "<Localization:144>";

        public static string GetString145() => "<Localization:145>";

        public static string GetString146() => "<Localization:146>";

        public static string GetString147() => "<Localization:147>";

        public static string GetString148() => "<Localization:148>";

        /// <summary>
        /// After 148 the sequence resumes at 151, then 153, then 154 onward. As with the other
        /// jumps, a number in between has no method to return it.
        /// </summary>
        public static string GetString151() => "<Localization:151>";

        public static string GetString153() => "<Localization:153>";

        public static string GetString154() => "<Localization:154>";

        public static string GetString155() => "<Localization:155>";

        public static string GetString156() => "<Localization:156>";

        public static string GetString157() => "<Localization:157>";

        public static string GetString158() => "<Localization:158>";

        public static string GetString159() => "<Localization:159>";

        /// <summary>
        /// The run continues at 161 after 159, and then stays unbroken through 214. That run is one
        /// of the longer stretches of consecutive entries in this class.
        /// </summary>
        public static string GetString161() => "<Localization:161>";

        public static string GetString162() => "<Localization:162>";

        public static string GetString163() => "<Localization:163>";

        public static string GetString164() => "<Localization:164>";

        public static string GetString165() => "<Localization:165>";

        public static string GetString166() => "<Localization:166>";

        public static string GetString167() => "<Localization:167>";

        public static string GetString168() => "<Localization:168>";

        public static string GetString169() => "<Localization:169>";

        public static string GetString170() => "<Localization:170>";

        public static string GetString171() => "<Localization:171>";

        public static string GetString172() => "<Localization:172>";

        public static string GetString173() => "<Localization:173>";

        public static string GetString174() => "<Localization:174>";

        public static string GetString175() => "<Localization:175>";

        public static string GetString176() => "<Localization:176>";

        public static string GetString177() => "<Localization:177>";

        public static string GetString178() => "<Localization:178>";

        public static string GetString179() => "<Localization:179>";

        public static string GetString180() => "<Localization:180>";

        public static string GetString181() => "<Localization:181>";

        public static string GetString182() => "<Localization:182>";

        public static string GetString183() => "<Localization:183>";

        public static string GetString184() => "<Localization:184>";

        public static string GetString185() => "<Localization:185>";

        public static string GetString186() => "<Localization:186>";

        public static string GetString187() => "<Localization:187>";

        public static string GetString188() => "<Localization:188>";

        public static string GetString189() => "<Localization:189>";

        public static string GetString190() => "<Localization:190>";

        public static string GetString191() => "<Localization:191>";

        public static string GetString192() => "<Localization:192>";

        public static string GetString193() => "<Localization:193>";

        public static string GetString194() => "<Localization:194>";

        public static string GetString195() => "<Localization:195>";

        public static string GetString196() => "<Localization:196>";

        public static string GetString197() => "<Localization:197>";

        public static string GetString198() => "<Localization:198>";

        public static string GetString199() => "<Localization:199>";

        public static string GetString200() => "<Localization:200>";

        public static string GetString201() => "<Localization:201>";

        public static string GetString202() => "<Localization:202>";

        public static string GetString203() => "<Localization:203>";

        public static string GetString204() => "<Localization:204>";

        public static string GetString205() => "<Localization:205>";

        public static string GetString206() => "<Localization:206>";

        public static string GetString207() => "<Localization:207>";

        public static string GetString208() => "<Localization:208>";

        public static string GetString209() => "<Localization:209>";

        public static string GetString210() => "<Localization:210>";

        public static string GetString211() => "<Localization:211>";

        public static string GetString212() => "<Localization:212>";

        public static string GetString213() => "<Localization:213>";

        public static string GetString214() => "<Localization:214>";

        /// <summary>
        /// After 214 the next declared number is 221. The run then continues, with 227 skipped,
        /// from 228 on.
        /// </summary>
        public static string GetString221() => "<Localization:221>";

        public static string GetString222() => "<Localization:222>";

        public static string GetString223() => "<Localization:223>";

        public static string GetString224() => "<Localization:224>";

        public static string GetString225() => "<Localization:225>";

        public static string GetString226() => "<Localization:226>";

        /// <summary>
        /// This token reads "&lt;Localization:228&gt;". Substring(14, 3) gives "228", which matches
        /// the suffix of the method name.
        /// </summary>
        public static string GetString228() => "<Localization:228>";

        public static string GetString229() => "<Localization:229>";

        public static string GetString230() => "<Localization:230>";

        public static string GetString231() => "<Localization:231>";

        public static string GetString232() => "<Localization:232>";

        public static string GetString233() => "<Localization:233>";

        public static string GetString234() => "<Localization:234>";

        public static string GetString235() => "<Localization:235>";

        public static string GetString236() => "<Localization:236>";

        public static string GetString237() => "<Localization:237>";

        public static string GetString238() => "<Localization:238>";

        public static string GetString239() => "<Localization:239>";

        public static string GetString240() => "<Localization:240>";

        public static string GetString241() => "<Localization:241>";

        public static string GetString242() => "<Localization:242>";

        public static string GetString243() => "<Localization:243>";

        public static string GetString244() => "<Localization:244>";

        public static string GetString245() => "<Localization:245>";

        public static string GetString246() => "<Localization:246>";

        public static string GetString247() => "<Localization:247>";

        public static string GetString248() => "<Localization:248>";

        public static string GetString249() => "<Localization:249>";

        public static string GetString250() => "<Localization:250>";

        public static string GetString251() => "<Localization:251>";

        public static string GetString252() => "<Localization:252>";

        public static string GetString253() => "<Localization:253>";

        public static string GetString254() => "<Localization:254>";

        public static string GetString255() => "<Localization:255>";

        public static string GetString256() => "<Localization:256>";

        public static string GetString257() => "<Localization:257>";

        public static string GetString258() => "<Localization:258>";

        public static string GetString259() => "<Localization:259>";

        public static string GetString260() => "<Localization:260>";

        public static string GetString261() => "<Localization:261>";

        public static string GetString262() => "<Localization:262>";

        public static string GetString263() => "<Localization:263>";

        public static string GetString264() => "<Localization:264>";

        public static string GetString265() => "<Localization:265>";

        public static string GetString266() => "<Localization:266>";

        public static string GetString267() => "<Localization:267>";

        public static string GetString268() => "<Localization:268>";

        public static string GetString269() => "<Localization:269>";

        public static string GetString270() => "<Localization:270>";

        public static string GetString271() => "<Localization:271>";

        public static string GetString272() => "<Localization:272>";

        public static string GetString273() => "<Localization:273>";

        public static string GetString274() => "<Localization:274>";

        public static string GetString275() => "<Localization:275>";

        public static string GetString276() => "<Localization:276>";

        public static string GetString277() => "<Localization:277>";

        public static string GetString278() => "<Localization:278>";

        public static string GetString279() => "<Localization:279>";

        public static string GetString280() => "<Localization:280>";

        public static string GetString281() => "<Localization:281>";

        public static string GetString282() => "<Localization:282>";

        public static string GetString283() => "<Localization:283>";

        public static string GetString284() => "<Localization:284>";

        public static string GetString285() => "<Localization:285>";

        public static string GetString286() => "<Localization:286>";

        public static string GetString287() => "<Localization:287>";

        public static string GetString288() => "<Localization:288>";

        public static string GetString289() => "<Localization:289>";

        public static string GetString290() => "<Localization:290>";

        public static string GetString291() => "<Localization:291>";

        public static string GetString292() => "<Localization:292>";

        public static string GetString293() => "<Localization:293>";

        public static string GetString294() => "<Localization:294>";

        public static string GetString295() => "<Localization:295>";

        public static string GetString296() => "<Localization:296>";

        public static string GetString297() => "<Localization:297>";

        public static string GetString298() => "<Localization:298>";

        public static string GetString299() => "<Localization:299>";

        public static string GetString300() => "<Localization:300>";

        public static string GetString301() => "<Localization:301>";

        public static string GetString302() => "<Localization:302>";

        public static string GetString303() => "<Localization:303>";

        public static string GetString304() => "<Localization:304>";

        public static string GetString305() => "<Localization:305>";

        public static string GetString306() => "<Localization:306>";

        public static string GetString307() => "<Localization:307>";

        public static string GetString308() => "<Localization:308>";

        public static string GetString309() => "<Localization:309>";

        public static string GetString310() => "<Localization:310>";

        public static string GetString311() => "<Localization:311>";

        public static string GetString312() => "<Localization:312>";

        public static string GetString313() => "<Localization:313>";

        public static string GetString314() => "<Localization:314>";

        public static string GetString315() => "<Localization:315>";

        public static string GetString316() => "<Localization:316>";

        public static string GetString317() => "<Localization:317>";

        public static string GetString318() => "<Localization:318>";

        public static string GetString319() => "<Localization:319>";

        public static string GetString320() => "<Localization:320>";

        public static string GetString321() => "<Localization:321>";

        public static string GetString322() => "<Localization:322>";

        public static string GetString323() => "<Localization:323>";

        public static string GetString324() => "<Localization:324>";

        public static string GetString325() => "<Localization:325>";

        public static string GetString326() => "<Localization:326>";

        public static string GetString327() => "<Localization:327>";

        public static string GetString328() => "<Localization:328>";

        public static string GetString329() => "<Localization:329>";

        public static string GetString330() => "<Localization:330>";

        public static string GetString331() => "<Localization:331>";

        public static string GetString332() => "<Localization:332>";

        public static string GetString333() => "<Localization:333>";

        public static string GetString334() => "<Localization:334>";

        public static string GetString335() => "<Localization:335>";

        /// <summary>
        /// After 335 the sequence resumes at 340. Any table that maps numbers to methods must skip
        /// 336 through 339.
        /// </summary>
        public static string GetString340() => "<Localization:340>";

        public static string GetString341() => "<Localization:341>";

        public static string GetString342() => "<Localization:342>";

        public static string GetString343() => "<Localization:343>";

        public static string GetString344() => "<Localization:344>";

        public static string GetString345() => "<Localization:345>";

        public static string GetString346() => "<Localization:346>";

        public static string GetString347() => "<Localization:347>";

        public static string GetString348() => "<Localization:348>";

        public static string GetString349() => "<Localization:349>";

        public static string GetString350() => "<Localization:350>";

        public static string GetString351() => "<Localization:351>";

        public static string GetString352() => "<Localization:352>";

        public static string GetString353() => "<Localization:353>";

        public static string GetString354() => "<Localization:354>";

        public static string GetString355() => "<Localization:355>";

        public static string GetString356() => "<Localization:356>";

        public static string GetString357() => "<Localization:357>";

        public static string GetString358() => "<Localization:358>";

        public static string GetString359() => "<Localization:359>";

        public static string GetString360() => "<Localization:360>";

        public static string GetString361() => "<Localization:361>";

        public static string GetString362() => "<Localization:362>";

        public static string GetString363() => "<Localization:363>";

        public static string GetString364() => "<Localization:364>";

        public static string GetString365() => "<Localization:365>";

        public static string GetString366() => "<Localization:366>";

        public static string GetString367() => "<Localization:367>";

        public static string GetString368() => "<Localization:368>";

        public static string GetString369() => "<Localization:369>";

        public static string GetString370() => "<Localization:370>";

        public static string GetString371() => "<Localization:371>";

        public static string GetString372() => "<Localization:372>";

        public static string GetString373() => "<Localization:373>";

        public static string GetString374() => "<Localization:374>";

        public static string GetString375() => "<Localization:375>";

        /// <summary>
        /// After 375 the next declared number is 377, and the run continues from there.
        /// </summary>
        public static string GetString377() => "<Localization:377>";

        public static string GetString378() => "<Localization:378>";

        public static string GetString379() => "<Localization:379>";

        public static string GetString380() => "<Localization:380>";

        public static string GetString381() => "<Localization:381>";

        public static string GetString382() => "<Localization:382>";

        public static string GetString383() => "<Localization:383>";

        public static string GetString384() => "<Localization:384>";

        public static string GetString385() => "<Localization:385>";

        public static string GetString386() => "<Localization:386>";

        public static string GetString387() => "<Localization:387>";

        public static string GetString388() => "<Localization:388>";

        public static string GetString389() => "<Localization:389>";

        public static string GetString390() => "<Localization:390>";

        public static string GetString391() => "<Localization:391>";

        public static string GetString392() => "<Localization:392>";

        public static string GetString393() => "<Localization:393>";

        public static string GetString394() => "<Localization:394>";

        public static string GetString395() => "<Localization:395>";

        public static string GetString396() => "<Localization:396>";

        public static string GetString397() => "<Localization:397>";

        public static string GetString398() => "<Localization:398>";

        public static string GetString399() => "<Localization:399>";

        /// <summary>
        /// After 399 the next declared number is 404, so a three-digit token here can start with a
        /// digit other than 3.
        /// </summary>
        public static string GetString404() => "<Localization:404>";

        public static string GetString405() => "<Localization:405>";

        public static string GetString406() => "<Localization:406>";

        public static string GetString407() => "<Localization:407>";

        public static string GetString408() => "<Localization:408>";

        public static string GetString409() => "<Localization:409>";

        public static string GetString410() => "<Localization:410>";

        public static string GetString411() => "<Localization:411>";

        public static string GetString412() => "<Localization:412>";

        public static string GetString413() => "<Localization:413>";

        public static string GetString414() => "<Localization:414>";

        public static string GetString415() => "<Localization:415>";

        public static string GetString416() => "<Localization:416>";

        public static string GetString417() => "<Localization:417>";

        public static string GetString418() => "<Localization:418>";

        public static string GetString419() => "<Localization:419>";

        public static string GetString420() => "<Localization:420>";

        public static string GetString421() => "<Localization:421>";

        public static string GetString422() => "<Localization:422>";

        public static string GetString423() => "<Localization:423>";

        public static string GetString424() => "<Localization:424>";

        public static string GetString425() => "<Localization:425>";

        public static string GetString426() => "<Localization:426>";

        public static string GetString427() => "<Localization:427>";

        public static string GetString428() => "<Localization:428>";

        public static string GetString429() => "<Localization:429>";

        public static string GetString430() => "<Localization:430>";

        public static string GetString431() => "<Localization:431>";

        public static string GetString432() => "<Localization:432>";

        public static string GetString433() => "<Localization:433>";

        public static string GetString434() => "<Localization:434>";

        public static string GetString435() => "<Localization:435>";

        public static string GetString436() => "<Localization:436>";

        public static string GetString437() => "<Localization:437>";

        public static string GetString438() => "<Localization:438>";

        public static string GetString439() => "<Localization:439>";

        public static string GetString440() => "<Localization:440>";

        public static string GetString441() => "<Localization:441>";

        public static string GetString442() => "<Localization:442>";

        public static string GetString443() => "<Localization:443>";

        public static string GetString444() => "<Localization:444>";

        public static string GetString445() => "<Localization:445>";

        public static string GetString446() => "<Localization:446>";

        public static string GetString447() => "<Localization:447>";

        public static string GetString448() => "<Localization:448>";

        public static string GetString449() => "<Localization:449>";

        public static string GetString450() => "<Localization:450>";

        public static string GetString451() => "<Localization:451>";

        public static string GetString452() => "<Localization:452>";

        public static string GetString453() => "<Localization:453>";

        public static string GetString454() => "<Localization:454>";

        public static string GetString455() => "<Localization:455>";

        public static string GetString456() => "<Localization:456>";

        public static string GetString457() => "<Localization:457>";

        public static string GetString458() => "<Localization:458>";

        public static string GetString459() => "<Localization:459>";

        public static string GetString460() => "<Localization:460>";

        public static string GetString461() => "<Localization:461>";

        public static string GetString462() => "<Localization:462>";

        public static string GetString463() => "<Localization:463>";

        public static string GetString464() => "<Localization:464>";

        public static string GetString465() => "<Localization:465>";

        public static string GetString466() => "<Localization:466>";

        public static string GetString467() => "<Localization:467>";

        public static string GetString468() => "<Localization:468>";

        public static string GetString469() => "<Localization:469>";

        public static string GetString470() => "<Localization:470>";

        public static string GetString471() => "<Localization:471>";

        public static string GetString472() => "<Localization:472>";

        public static string GetString473() => "<Localization:473>";

        public static string GetString474() => "<Localization:474>";

        public static string GetString475() => "<Localization:475>";

        /// <summary>
        /// After 475 the sequence resumes at 478, and later jumps from 490 to 493.
        /// </summary>
        public static string GetString478() => "<Localization:478>";

        public static string GetString479() => "<Localization:479>";

        public static string GetString480() => "<Localization:480>";

        public static string GetString481() => "<Localization:481>";

        public static string GetString482() => "<Localization:482>";

        public static string GetString483() => "<Localization:483>";

        public static string GetString484() => "<Localization:484>";

        public static string GetString485() => "<Localization:485>";

        public static string GetString486() => "<Localization:486>";

        public static string GetString487() => "<Localization:487>";

        public static string GetString488() => "<Localization:488>";

        public static string GetString489() => "<Localization:489>";

        public static string GetString490() => "<Localization:490>";

        public static string GetString493() => "<Localization:493>";

        public static string GetString494() => "<Localization:494>";

        public static string GetString495() => "<Localization:495>";

        public static string GetString496() => "<Localization:496>";

        public static string GetString497() => "<Localization:497>";

        public static string GetString498() => "<Localization:498>";

        public static string GetString499() => "<Localization:499>";

        public static string GetString500() => "<Localization:500>";

        public static string GetString501() => "<Localization:501>";

        public static string GetString502() => "<Localization:502>";

        public static string GetString503() => "<Localization:503>";

        public static string GetString504() => "<Localization:504>";

        public static string GetString505() => "<Localization:505>";

        public static string GetString506() => "<Localization:506>";

        /// <summary>
        /// After 506 the next declared number is 513. The run then continues unbroken through 559.
        /// </summary>
        public static string GetString513() => "<Localization:513>";

        public static string GetString514() => "<Localization:514>";

        public static string GetString515() => "<Localization:515>";

        public static string GetString516() => "<Localization:516>";

        public static string GetString517() => "<Localization:517>";

        public static string GetString518() => "<Localization:518>";

        public static string GetString519() => "<Localization:519>";

        public static string GetString520() => "<Localization:520>";

        public static string GetString521() => "<Localization:521>";

        public static string GetString522() => "<Localization:522>";

        public static string GetString523() => "<Localization:523>";

        public static string GetString524() => "<Localization:524>";

        public static string GetString525() => "<Localization:525>";

        public static string GetString526() => "<Localization:526>";

        public static string GetString527() => "<Localization:527>";

        public static string GetString528() => "<Localization:528>";

        public static string GetString529() => "<Localization:529>";

        public static string GetString530() => "<Localization:530>";

        public static string GetString531() => "<Localization:531>";

        public static string GetString532() => "<Localization:532>";

        public static string GetString533() => "<Localization:533>";

        public static string GetString534() => "<Localization:534>";

        public static string GetString535() => "<Localization:535>";

        public static string GetString536() => "<Localization:536>";

        public static string GetString537() => "<Localization:537>";

        public static string GetString538() => "<Localization:538>";

        public static string GetString539() => "<Localization:539>";

        public static string GetString540() => "<Localization:540>";

        public static string GetString541() => "<Localization:541>";

        public static string GetString542() => "<Localization:542>";

        public static string GetString543() => "<Localization:543>";

        public static string GetString544() => "<Localization:544>";

        public static string GetString545() => "<Localization:545>";

        public static string GetString546() => "<Localization:546>";

        public static string GetString547() => "<Localization:547>";

        public static string GetString548() => "<Localization:548>";

        public static string GetString549() => "<Localization:549>";

        public static string GetString550() => "<Localization:550>";

        public static string GetString551() => "<Localization:551>";

        public static string GetString552() => "<Localization:552>";

        public static string GetString553() => "<Localization:553>";

        public static string GetString554() => "<Localization:554>";

        public static string GetString555() => "<Localization:555>";

        public static string GetString556() => "<Localization:556>";

        public static string GetString557() => "<Localization:557>";

        public static string GetString558() => "<Localization:558>";

        public static string GetString559() => "<Localization:559>";

        /// <summary>
        /// Only 561 is declared between 559 and 566. The next entry after it is 566.
        /// </summary>
        public static string GetString561() => "<Localization:561>";

        public static string GetString566() => "<Localization:566>";

        public static string GetString567() => "<Localization:567>";

        public static string GetString568() => "<Localization:568>";

        public static string GetString569() => "<Localization:569>";

        public static string GetString570() => "<Localization:570>";

        public static string GetString571() => "<Localization:571>";

        public static string GetString572() => "<Localization:572>";

        public static string GetString573() => "<Localization:573>";

        public static string GetString574() => "<Localization:574>";

        public static string GetString575() => "<Localization:575>";

        public static string GetString576() => "<Localization:576>";

        public static string GetString577() => "<Localization:577>";

        public static string GetString578() => "<Localization:578>";

        public static string GetString579() => "<Localization:579>";

        public static string GetString580() => "<Localization:580>";

        public static string GetString581() => "<Localization:581>";

        public static string GetString582() => "<Localization:582>";

        public static string GetString583() => "<Localization:583>";

        public static string GetString584() => "<Localization:584>";

        public static string GetString585() => "<Localization:585>";

        public static string GetString586() => "<Localization:586>";

        public static string GetString587() => "<Localization:587>";

        public static string GetString588() => "<Localization:588>";

        public static string GetString589() => "<Localization:589>";

        public static string GetString590() => "<Localization:590>";

        public static string GetString591() => "<Localization:591>";

        public static string GetString592() => "<Localization:592>";

        public static string GetString593() => "<Localization:593>";

        public static string GetString594() => "<Localization:594>";

        public static string GetString595() => "<Localization:595>";

        public static string GetString596() => "<Localization:596>";

        public static string GetString597() => "<Localization:597>";

        public static string GetString598() => "<Localization:598>";

        public static string GetString599() => "<Localization:599>";

        public static string GetString600() => "<Localization:600>";

        public static string GetString601() => "<Localization:601>";

        public static string GetString602() => "<Localization:602>";

        public static string GetString603() => "<Localization:603>";

        public static string GetString604() => "<Localization:604>";

        public static string GetString605() => "<Localization:605>";

        public static string GetString606() => "<Localization:606>";

        public static string GetString607() => "<Localization:607>";

        public static string GetString608() => "<Localization:608>";

        public static string GetString609() => "<Localization:609>";

        public static string GetString610() => "<Localization:610>";

        public static string GetString611() => "<Localization:611>";

        public static string GetString612() => "<Localization:612>";

        public static string GetString613() => "<Localization:613>";

        public static string GetString614() => "<Localization:614>";

        public static string GetString615() => "<Localization:615>";

        public static string GetString616() => "<Localization:616>";

        public static string GetString617() => "<Localization:617>";

        public static string GetString618() => "<Localization:618>";

        public static string GetString619() => "<Localization:619>";

        public static string GetString620() => "<Localization:620>";

        public static string GetString621() => "<Localization:621>";

        public static string GetString622() => "<Localization:622>";

        public static string GetString623() => "<Localization:623>";

        public static string GetString624() => "<Localization:624>";

        public static string GetString625() => "<Localization:625>";

        public static string GetString626() => "<Localization:626>";

        public static string GetString627() => "<Localization:627>";

        public static string GetString628() => "<Localization:628>";

        public static string GetString629() => "<Localization:629>";

        /// <summary>
        /// After 629 the sequence resumes at 631, and the run then continues through 703.
        /// </summary>
        public static string GetString631() => "<Localization:631>";

        public static string GetString632() => "<Localization:632>";

        public static string GetString633() => "<Localization:633>";

        public static string GetString634() => "<Localization:634>";

        public static string GetString635() => "<Localization:635>";

        public static string GetString636() => "<Localization:636>";

        public static string GetString637() => "<Localization:637>";

        public static string GetString638() => "<Localization:638>";

        public static string GetString639() => "<Localization:639>";

        public static string GetString640() => "<Localization:640>";

        public static string GetString641() => "<Localization:641>";

        public static string GetString642() => "<Localization:642>";

        public static string GetString643() => "<Localization:643>";

        public static string GetString644() => "<Localization:644>";

        public static string GetString645() => "<Localization:645>";

        public static string GetString646() => "<Localization:646>";

        public static string GetString647() => "<Localization:647>";

        public static string GetString648() => "<Localization:648>";

        public static string GetString649() => "<Localization:649>";

        public static string GetString650() => "<Localization:650>";

        public static string GetString651() => "<Localization:651>";

        public static string GetString652() => "<Localization:652>";

        public static string GetString653() => "<Localization:653>";

        public static string GetString654() => "<Localization:654>";

        public static string GetString655() => "<Localization:655>";

        public static string GetString656() => "<Localization:656>";

        public static string GetString657() => "<Localization:657>";

        public static string GetString658() => "<Localization:658>";

        public static string GetString659() => "<Localization:659>";

        public static string GetString660() => "<Localization:660>";

        public static string GetString661() => "<Localization:661>";

        public static string GetString662() => "<Localization:662>";

        public static string GetString663() => "<Localization:663>";

        public static string GetString664() => "<Localization:664>";

        public static string GetString665() => "<Localization:665>";

        public static string GetString666() => "<Localization:666>";

        public static string GetString667() => "<Localization:667>";

        public static string GetString668() => "<Localization:668>";

        public static string GetString669() => "<Localization:669>";

        public static string GetString670() => "<Localization:670>";

        public static string GetString671() => "<Localization:671>";

        public static string GetString672() => "<Localization:672>";

        public static string GetString673() => "<Localization:673>";

        public static string GetString674() => "<Localization:674>";

        public static string GetString675() => "<Localization:675>";

        public static string GetString676() => "<Localization:676>";

        public static string GetString677() => "<Localization:677>";

        public static string GetString678() => "<Localization:678>";

        public static string GetString679() => "<Localization:679>";

        public static string GetString680() => "<Localization:680>";

        public static string GetString681() => "<Localization:681>";

        public static string GetString682() => "<Localization:682>";

        public static string GetString683() => "<Localization:683>";

        public static string GetString684() => "<Localization:684>";

        public static string GetString685() => "<Localization:685>";

        public static string GetString686() => "<Localization:686>";

        public static string GetString687() => "<Localization:687>";

        public static string GetString688() => "<Localization:688>";

        public static string GetString689() => "<Localization:689>";

        public static string GetString690() => "<Localization:690>";

        public static string GetString691() => "<Localization:691>";

        public static string GetString692() => "<Localization:692>";

        public static string GetString693() => "<Localization:693>";

        public static string GetString694() => "<Localization:694>";

        public static string GetString695() => "<Localization:695>";

        public static string GetString696() => "<Localization:696>";

        public static string GetString697() => "<Localization:697>";

        public static string GetString698() => "<Localization:698>";

        public static string GetString699() => "<Localization:699>";

        public static string GetString700() => "<Localization:700>";

        public static string GetString701() => "<Localization:701>";

        public static string GetString702() => "<Localization:702>";

        public static string GetString703() => "<Localization:703>";

        /// <summary>
        /// After 703 the next declared number is 705. From there the methods run consecutively to
        /// the end of the class.
        /// </summary>
        public static string GetString705() => "<Localization:705>";

        public static string GetString706() => "<Localization:706>";

        public static string GetString707() => "<Localization:707>";

        public static string GetString708() => "<Localization:708>";

        public static string GetString709() => "<Localization:709>";

        public static string GetString710() => "<Localization:710>";

        public static string GetString711() => "<Localization:711>";

        public static string GetString712() => "<Localization:712>";

        public static string GetString713() => "<Localization:713>";

        public static string GetString714() => "<Localization:714>";

        public static string GetString715() => "<Localization:715>";

        public static string GetString716() => "<Localization:716>";

        public static string GetString717() => "<Localization:717>";

        public static string GetString718() => "<Localization:718>";

        public static string GetString719() => "<Localization:719>";

        public static string GetString720() => "<Localization:720>";

        public static string GetString721() => "<Localization:721>";

        public static string GetString722() => "<Localization:722>";

        public static string GetString723() => "<Localization:723>";

        public static string GetString724() => "<Localization:724>";

        public static string GetString725() => "<Localization:725>";

        public static string GetString726() => "<Localization:726>";

        public static string GetString727() => "<Localization:727>";

        public static string GetString728() => "<Localization:728>";

        public static string GetString729() => "<Localization:729>";

        public static string GetString730() => "<Localization:730>";

        public static string GetString731() => "<Localization:731>";

        public static string GetString732() => "<Localization:732>";

        public static string GetString733() => "<Localization:733>";

        public static string GetString734() => "<Localization:734>";

        public static string GetString735() => "<Localization:735>";

        public static string GetString736() => "<Localization:736>";

        public static string GetString737() => "<Localization:737>";

        public static string GetString738() => "<Localization:738>";

        /// <summary>
        /// This is the highest number declared, and its token "&lt;Localization:739&gt;" is 18
        /// characters long. Substring(14, 18 - 15) gives "739". An entry added after it should keep
        /// the ascending order and make the token's number match the method's suffix.
        /// </summary>
        public static string GetString739() => "<Localization:739>";
    }
}
