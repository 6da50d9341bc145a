/*
 * Static game data and small helpers: CharDef entries describe playable characters, ZDef entries
 * describe enemy types, and KA holds both tables plus upgrade formulas and PlayerPrefs-backed
 * progress. Rig wraps a character's Animator. Hazirla must run once the animator is assigned,
 * since it decides whether an upper-body layer exists and measures movement speeds from clips.
 * Tetik then routes each animation request either to triggers or to cross-fades on both layers.
 * Gorunum stores the chosen appearance as indices into its colour tables and clamps saved values
 * back into range when it loads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Karakter tanımı: kadro verisi (can, hız, hasar, beceri, fiyat).
public class CharDef {
    public string id, name, role, weapon, outfit, skillName, skill2Name, tanim, arti, eksi, model;
    public Color col, hair;
    public float hp, spd, dmg, rate, range, arcDeg, pspd;
    public AtkType type;
    public SkillKind skill; public float skCd, skR, skMult, skStun, skDist; public int skN;
    public int price; // 0 = baştan açık; >0 = Gold ile alınır
    /// <summary>
    /// MemberwiseClone makes a shallow copy. Every field is a string or a value type, so changing
    /// the copy never alters the shared definition. Only model and role differ from the source.
    /// </summary>
    public CharDef Kopya(string yeniModel, string yeniRol) { var c=(CharDef)MemberwiseClone(); c.model=yeniModel; c.role=yeniRol; return c; }
}
// Saldırı türü; Melee varsayılan (0): sağ tık onda şarj eder.
public enum AtkType { Melee, Ranged }
// Beceri türü. Wide, Aoe ile aynı: boksörün Aoe becerisi Unit.Skill'in Wide/Slam dalında (aparkat).
public enum SkillKind { Dash, Fan, Slam, Aoe, Wide = Aoe }
// Engel kutusu: zeminde x0..x1, z0..z1 arası, h yüksekliğinde. Sınıf: kasa kendi kutusunu referansla siler.
public class Obs { public float x0, x1, z0, z1, h; }
public class ZDef { public string id; public float hp, spd, dmg, r, rate, range; public bool ranged; public Color col; }
public class Rig {
    public Transform model, armR, armL, legR, legL, weaponTip; public bool alt, both;
    public Animator anim;
    /// <summary>
    /// Hash of the state named Bos. Its presence in layer 1 is the test for an upper-body layer,
    /// and it is the state that layer cross-fades to when it has no matching clip.
    /// </summary>
    static readonly int BosHash=Animator.StringToHash("Bos");
    HashSet<string> prm; // animator'da kayıtlı parametre isimleri
    public bool Ust;     // Üst Beden katmanı var mı (yoksa tümü tek katman gibi çalışır)
    public bool yuruyor; // saldırı üstteyken bacak katmanı yine de yürüsün diye yerel durum
    public float rest=-20f, hit=-100f, scale=1;
    /// <summary>
    /// Default clip speeds for forward, back, sideways and run. Hazirla overwrites them with
    /// measured clip speeds only when an upper layer exists.
    /// </summary>
    public float vIleri=4.5f, vGeri=3f, vYan=3.5f, vKosu=4.5f;
    public void Tetik(string ad){ Tetik(ad,null); }
    public void Hazirla() {
        // Clearing prm forces Var to rebuild the parameter set from the current controller, so
        // calling Hazirla again after swapping the animator keeps lookups current.
        prm=null; Ust=false;
        if(anim==null||anim.runtimeAnimatorController==null) return;
        Ust = anim.layerCount>1 && anim.HasState(1,BosHash);
        if(!Ust) return;
        // kliplerin ortalama hızları: hareket hızına göre kayma olmasın
        foreach(var c in anim.runtimeAnimatorController.animationClips){
            // Clips whose average speed is below 0.5 are skipped as stationary, so idle clips
            // never replace a speed.
            if(c==null) continue; float v=c.averageSpeed.magnitude; if(v<0.5f) continue;
            // The name is matched by its suffix after the last underscore, except duz_bekle, which
            // is kept whole. For example, a clip named oyuncu_kos with average speed 4.2 sets
            // vIleri to 4.2.
            string n=c.name; int k=n.LastIndexOf('_'); if(k>=0 && n!="duz_bekle") n=n.Substring(k+1); // oyuncu_calis → calis
            if(n=="kos") vIleri=v; else if(n=="kosu") vKosu=v; else if(n=="geri") vGeri=v;
            else if(n=="yansol"||n=="yansag") vYan=v;
        }
    }
    /// <summary>
    /// Builds the parameter-name set on the first call and reuses it until Hazirla clears it. If no
    /// controller is present at that first call, the set stays empty and every lookup returns false
    /// until the reset.
    /// </summary>
    public bool Var(string ad){ if(prm==null){prm=new HashSet<string>(); if(anim!=null&&anim.runtimeAnimatorController!=null) foreach(var p in anim.parameters) prm.Add(p.name);} return prm.Contains(ad);}
    // Tetikle: Üst Beden katmanı varsa aynı animasyonu üst katmanda da oynat;
    //   katman yoksa düz tetik (ad, yoksa yedek) — parametre eksikse çökmez.
    public void Tetik(string ad, string yedek){
        // A missing or disabled animator makes the call do nothing, so callers need not check
        // first.
        if(anim==null||!anim.isActiveAndEnabled) return;
        // Single-layer path: fires trigger ad if that parameter exists, otherwise yedek if it
        // exists, otherwise nothing.
        if(!Ust){ if(Var(ad))anim.SetTrigger(ad); else if(yedek!=null&&Var(yedek))anim.SetTrigger(yedek); return; }
        // With an upper layer, ad is looked up as a state name rather than a trigger in both layer
        // 1 and layer 0.
        int h=Animator.StringToHash(ad);
        bool ust=anim.HasState(1,h); bool alt=anim.HasState(0,h);
        // When neither layer has the state, the fallback is retried through the one-argument
        // overload. That overload passes a null fallback, so the recursion stops after one step.
        if(!ust && !alt){ if(yedek!=null) Tetik(yedek); return; }
        if(ust)anim.CrossFadeInFixedTime(h,0.13f,1); else anim.CrossFadeInFixedTime(BosHash,0.12f,1); // üstte klip yoksa Boş'a geç
        if(alt) { if(!ust || !yuruyor) anim.CrossFadeInFixedTime(h,0.13f,0); } // yürürken bacak katmanına dokunulmaz
    }
    /// <summary>
    /// Ayar and Sayi skip parameters the controller does not declare. Sayi passes yumusat and dt to
    /// SetFloat as the damping time and the frame time.
    /// </summary>
    public void Ayar(string ad,bool v){ if(anim!=null&&anim.isActiveAndEnabled&&Var(ad))anim.SetBool(ad,v); }
    public void Sayi(string ad,float v,float yumusat,float dt){ if(anim!=null&&anim.isActiveAndEnabled&&Var(ad))anim.SetFloat(ad,v,yumusat,dt); }
}

// Görünüm: ten/saç/kıyafet/vücut seçimi, PlayerPrefs'te saklanır.
public struct Gorunum {
    public int ten, sac, kiyafet, vucut;
    public static Gorunum Kayitli {
        // Saved indices are clamped into each colour table, so an out-of-range stored value still
        // selects a valid colour; missing keys read as index 0.
        get { return new Gorunum{ ten=Mathf.Clamp(PlayerPrefs.GetInt("ka_ten",0),0,TenRenk.Length-1), sac=Mathf.Clamp(PlayerPrefs.GetInt("ka_sac",0),0,SacRenk.Length-1),
            kiyafet=Mathf.Clamp(PlayerPrefs.GetInt("ka_kiy",0),0,KiyafetRenk.Length-1), vucut=0 }; }
        set { PlayerPrefs.SetInt("ka_ten",value.ten); PlayerPrefs.SetInt("ka_sac",value.sac); PlayerPrefs.SetInt("ka_kiy",value.kiyafet); PlayerPrefs.SetInt("ka_vuc",value.vucut); }
    }
    /// <summary>
    /// A non-negative kiyafetRengi fixes the outfit colour index, and a negative value picks one at
    /// random. Random.Range with integer bounds excludes the upper bound, so every index stays
    /// inside its table.
    /// </summary>
    public static Gorunum Rastgele(int kiyafetRengi){
        return new Gorunum{ ten=UnityEngine.Random.Range(0,TenRenk.Length), sac=UnityEngine.Random.Range(0,SacRenk.Length),
            kiyafet=kiyafetRengi>=0?kiyafetRengi:UnityEngine.Random.Range(0,KiyafetRenk.Length), vucut=0 };
    }
    /// <summary>
    /// Each name array lines up index for index with its colour or scale array.
    /// </summary>
    public static readonly string[] TenAd = new string[]{ "Buğday","Açık","Bronz","Esmer","Koyu" };
    public static readonly Color[] TenRenk = new Color[]{ KA.Hex("e8a66b"), KA.Hex("f6cfae"), KA.Hex("c98a55"), KA.Hex("9a623c"), KA.Hex("6a4028") };
    public static readonly string[] SacAd = new string[]{ "Kestane","Siyah","Sarı","Kızıl","Gri" };
    public static readonly Color[] SacRenk = new Color[]{ KA.Hex("5a3a26"), KA.Hex("1f1c1e"), KA.Hex("d9b24c"), KA.Hex("b5431f"), KA.Hex("b9bcc4") };
    public static readonly string[] KiyafetAd = new string[]{ "Kırmızı","Mavi","Yeşil","Sarı","Mor","Siyah" };
    public static readonly Color[] KiyafetRenk = new Color[]{ KA.Hex("d8221c"), KA.Hex("2468d8"), KA.Hex("2a9a48"), KA.Hex("f0b818"), KA.Hex("8a44d8"), KA.Hex("30323a") };
    public static readonly string[] VucutAd = new string[]{ "Normal","İnce","İri" };
    public static readonly Vector2[] VucutOlcek = new Vector2[]{ new Vector2(1f,1f), new Vector2(0.9f,1.03f), new Vector2(1.13f,0.98f) };
}

public static class KA
{
    public const int MaxLv = 12;
    public const float Half = 40f; // saha yarı-genişlik
    /// <summary>
    /// Prepends # before parsing and falls back to white when the string does not parse.
    /// </summary>
    public static Color Hex(string h){ Color c; return ColorUtility.TryParseHtmlString("#"+h,out c)?c:Color.white; }
    // Enfekte: bir oyuncu karakterinin klonu (aynı model, kıyafet ve saç), yeşil renk ve sabit düşman değerleriyle
    public static CharDef Enfekte(CharDef asil) => new CharDef{id="enfekte", model=string.IsNullOrEmpty(asil.model)?asil.id:asil.model, name=asil.name, role="Enfekte", weapon="Pençe", outfit=asil.outfit, skillName="Hamle", skill2Name="Atılış", tanim="", arti="", eksi="",
        col=Hex("7dff5a"), hair=asil.hair, hp=600, spd=5.3f, dmg=45, rate=0.45f, range=2.3f, arcDeg=120, type=AtkType.Melee,
        skill=SkillKind.Dash, skCd=5, skMult=1.8f, skDist=7 };
    /// <summary>
    /// Maps an upgrade level to a tier from 0 to 4, used as an index into Tier: levels 0–2 give 0,
    /// 3–5 give 1, 6–8 give 2, 9–11 give 3, and MaxLv or above gives 4.
    /// </summary>
    public static int TierOf(int l){ if(l>=MaxLv)return 4; if(l>=9)return 3; if(l>=6)return 2; if(l>=3)return 1; return 0; }
    /// <summary>
    /// Cost grows by 45% per level: level 0 costs 80, level 2 costs 80×2.1025 ≈ 168, and level 5
    /// costs 80×6.41 ≈ 513.
    /// </summary>
    public static int UpCost(int l){ return Mathf.RoundToInt(80*Mathf.Pow(1.45f,l)); }
    /// <summary>
    /// Success is certain below level 3. After that it drops 9 points per level, starting at 91%
    /// for level 3, with a floor of 25%. Level 10 gives 28%; level 11 would give 19% and is raised
    /// to 25%.
    /// </summary>
    public static float UpChance(int l){ return l<3?1f:Mathf.Max(0.25f,1f-(l-2)*0.09f); }
    /// <summary>
    /// Linear per-level multipliers; at level 12, WMul is 2.68 and OMul is 2.44.
    /// </summary>
    public static float WMul(int l){ return 1f+0.14f*l; }
    public static float OMul(int l){ return 1f+0.12f*l; }

    /// <summary>
    /// Progress lives in PlayerPrefs under ka_ keys, and a first run starts with 300 gold.
    /// </summary>
    public static int Gold { get{return PlayerPrefs.GetInt("ka_gold",300);} set{PlayerPrefs.SetInt("ka_gold",value);} }
    public static int Wins { get{return PlayerPrefs.GetInt("ka_wins",0);} set{PlayerPrefs.SetInt("ka_wins",value);} }
    public static int Best { get{return PlayerPrefs.GetInt("ka_best",0);} set{PlayerPrefs.SetInt("ka_best",value);} }
    /// <summary>
    /// Defaults to index 3 and is clamped to a valid Chars index on read; the setter stores the raw
    /// value.
    /// </summary>
    public static int Sel { get{return Mathf.Clamp(PlayerPrefs.GetInt("ka_rol",3),0,Chars.Length-1);} set{PlayerPrefs.SetInt("ka_rol",value);} }
    /// <summary>
    /// i must be a valid Chars index. Characters with price 0 count as owned without any saved
    /// flag, and every entry shown has price 0.
    /// </summary>
    public static bool Owned(int i){ return Chars[i].price==0 || PlayerPrefs.GetInt("ka_own"+i,0)==1; }
    public static void Own(int i){ PlayerPrefs.SetInt("ka_own"+i,1); }
    /// <summary>
    /// Two per-character level counters, keyed by Chars index, that default to 0.
    /// </summary>
    public static int Lw(int i){return PlayerPrefs.GetInt("ka_w"+i,0);} public static int Lo(int i){return PlayerPrefs.GetInt("ka_o"+i,0);}
    public static void SetLw(int i,int v){PlayerPrefs.SetInt("ka_w"+i,v);} public static void SetLo(int i,int v){PlayerPrefs.SetInt("ka_o"+i,v);}

    /// <summary>
    /// Tier colours, indexed by the result of TierOf from 0 to 4.
    /// </summary>
    public static readonly Color[] Tier = new Color[]{ Color.white, Hex("4fc3ff"), Hex("c06bff"), Hex("ffcf40"), Hex("ff4d6d") };

    /// <summary>
    /// Array order is the character index used by Sel, Owned and the ka_own, ka_w and ka_o keys, so
    /// reordering entries remaps saved progress. id and model differ here; Enfekte copies model and
    /// falls back to id only when model is empty. pspd is set only on the Ranged entries.
    /// </summary>
    public static readonly CharDef[] Chars = new CharDef[] {
        new CharDef{id="basketbolcu",model="yardim_jonglor",name="Jonglör",role="Jonglör",weapon="Lobut",outfit="Soytarı Kıyafeti",tanim="Şovmen nişancı: mesafeyi korur, dönen lobut fırlatır",arti="Uzaktan isabetli, zil tuzağıyla kalabalığı sersemletir",eksi="Yakında savunmasız",
            col=Hex("f08a1c"),hair=Hex("4a2a1c"),hp=1300,spd=4.7f,dmg=92,rate=0.62f,range=12,pspd=30,type=AtkType.Ranged,
            skill=SkillKind.Fan,skCd=5,skN=5,skMult=1.5f,price=0,skillName="Lobut Yağmuru",skill2Name="Zil Tuzağı"},
        new CharDef{id="sihirbaz",model="yardim_sihirbaz",name="Sihirbaz",role="Sihirbaz",weapon="Asa ve İskambil",outfit="Silindir Şapka ve Pelerin",tanim="Hileci büyücü çocuk: kart atar, kaybolur, tavşan saldırtır",arti="En uzun menzil, sıkışınca kaybolup kaçar",eksi="Yakında zayıf, düşük can",
            col=Hex("8a44d8"),hair=Hex("4a2a1c"),hp=1250,spd=4.4f,dmg=88,rate=0.5f,range=15,pspd=28,type=AtkType.Ranged,
            skill=SkillKind.Fan,skCd=8,skN=9,skMult=1.2f,price=0,skillName="Kaybol",skill2Name="Patlayan Tavşan"},
        new CharDef{id="palyaco",model="yardim_palyaco",name="Palyaço",role="Palyaço",weapon="Dev Oyuncak Çekiç",outfit="Tulum ve Peruk",tanim="Kaotik kavgacı: dev çekiçle yere vurur, dönerek dalar",arti="Geniş vuruş, sersemletir, kalabalığı dağıtır",eksi="Yavaş toparlanır",
            col=Hex("f0b818"),hair=Hex("4a2a1c"),hp=1500,spd=4.9f,dmg=135,rate=0.62f,range=2.9f,arcDeg=150,type=AtkType.Melee,
            skill=SkillKind.Slam,skCd=8,skR=4.8f,skMult=2.2f,skStun=1.4f,price=0,skillName="Yer Sarsıntısı",skill2Name="Fırıl Fırıl"},
        new CharDef{id="boksor",model="siska_boksor",name="Sıska",role="Boksör",weapon="Boks Eldiveni",outfit="Boks Takımı",tanim="Hızlı dövüşçü",
            arti="En yüksek koşu ve saldırı hızı",eksi="En düşük can",
            col=Hex("d8322a"),hair=Hex("4a2a1c"),hp=1100,spd=5.4f,dmg=80,rate=0.3f,range=2.3f,arcDeg=110,type=AtkType.Melee,
            skill=SkillKind.Aoe,skCd=6,skR=3.2f,skMult=2.6f,price=0,skillName="Aparkat",skill2Name="Nakavt Dalışı"},
        new CharDef{id="sumo",model="yardim_gucluadam",name="Güçlü Adam",role="Güçlü Adam",weapon="Demir Dambıl",outfit="Güreşçi Tulumu",tanim="Tank: zombiyi kaldırıp fırlatır, göğüs gerip hepsini üstüne çeker",
            arti="En yüksek güç ve can",eksi="Yavaş ve ağır",
            col=Hex("e0559a"),hair=Hex("4a2a1c"),hp=2000,spd=3.8f,dmg=140,rate=0.62f,range=2.5f,arcDeg=120,type=AtkType.Melee,
            skill=SkillKind.Slam,skCd=9,skR=5.8f,skMult=3f,skStun=1.00f,price=0,skillName="Kaldır-Fırlat",skill2Name="Göğüs Germe"},
        new CharDef{id="akrobat",model="yardim_akrobat",name="Akrobat",role="Akrobat",weapon="Jimnastik Çemberi",outfit="Akrobat Mayosu",tanim="Çevik vur-kaç: tekme kombosu, takla, bumerang çember",
            arti="En hızlı hareket, takla ile arayı kapatır",eksi="Düşük can",
            col=Hex("d8322a"),hair=Hex("5a2a1c"),hp=1150,spd=5.6f,dmg=78,rate=0.32f,range=2.4f,arcDeg=120,type=AtkType.Melee,
            skill=SkillKind.Dash,skCd=6,skDist=7f,skMult=2.2f,price=0,skillName="Takla Hücumu",skill2Name="Bumerang Çember"},
    };
    /// <summary>
    /// Enemy type table; only spitter sets ranged.
    /// </summary>
    public static readonly ZDef[] Z = new ZDef[]{
        new ZDef{id="walker",  hp=260,  spd=3.0f, dmg=45,  r=0.50f,rate=0.9f, range=1.1f, col=Hex("6f9a55")},
        new ZDef{id="runner",  hp=140,  spd=5.6f, dmg=30,  r=0.42f,rate=0.6f, range=1.0f, col=Hex("a3b04a")},
        new ZDef{id="brute",   hp=900,  spd=2.2f, dmg=110, r=0.85f,rate=1.3f, range=1.5f, col=Hex("4f7a6a")},
        new ZDef{id="spitter", hp=200,  spd=2.6f, dmg=40,  r=0.50f,rate=1.8f, range=10f, ranged=true, col=Hex("7ac28f")},
        new ZDef{id="boss",    hp=5000, spd=2.6f, dmg=160,r=1.70f,rate=1.1f, range=2.9f,col=Hex("8d3a8f")},
        new ZDef{id="dev",     hp=1500, spd=2.4f, dmg=80, r=1.10f,rate=1.2f, range=2.1f,col=Hex("8a44d8")},
    };

    public static readonly string[] Names = new string[]{ "Rüzgar","Bora","Aslan","Derin","Poyraz","Yaman","Kuzey","Alaz","Toprak","Efe" };
}
