/*
 * Writes a fixed set of registry values, each holding a random integer, under subkeys of the same
 * base path that RegistryToken uses. The static constructor fills a list of subkey and value-name
 * pairs once, before the class is first used. WriteDummyData walks that list and writes only the
 * values not yet present, so existing values keep their numbers across calls. RegistryToken.Write
 * calls WriteDummyData after each token save, so these values build up beside the real token
 * entries.
 */
using CommonUtil;
using System;
using System.Collections.Generic;

namespace NorneTia
{
    //--------------------------------------------
    // 機能：ダミーレジストリデータクラス
    // 説明：レジストリへダミーデータを保存します。
    //--------------------------------------------
    public static class DummyRegistryData
    {
        /// <summary>
        /// Must stay equal to the base path in RegistryToken, since both classes write beneath the
        /// same key; the trailing backslash lets a subkey name be appended directly, e.g. base +
        /// "qiw" gives "Software\\Pribedex2\\qiw".
        /// </summary>
        const string RegistryBase = "Software\\Pribedex2\\";

        //--------------------------------------------
        // 機能：ダミーレジストリデータのリストです。
        //--------------------------------------------
        static List<string[]> dummyDatas = new List<string[]>();
        //--------------------------------------------
        // 機能：ダミーレジストリデータのリストに要素を追加します。
        // 要素：[0] = レジスリのサブキーパス
        //       [1] = レジストリへ保存する値の名称
        //--------------------------------------------
        static DummyRegistryData()
        {
            // Each entry is {subkey, value name}. Several entries share a subkey (for example
            // "qiw", "osk", "bwh", "bpw", and "ac" and "mv" appear twice), so one subkey can hold
            // many values. If a subkey and value-name pair were ever listed twice, the Exist check
            // in WriteDummyData would make the second write a no-op.
            dummyDatas.Add(new string[] { "qiw", "vs+Oz4HPrM+Oz3fPos+uz3zPic+Az3fPa8+nz67P" });
            dummyDatas.Add(new string[] { "qiw", "as9tz7HPvM+Zz4LPpc+Pz7LPpc+Uz7rPns99z3DP" });
            dummyDatas.Add(new string[] { "qiw", "ks+hz3LPjs+oz7bPjc+Ez5vPks+tz7zPgM+uz53P" });
            dummyDatas.Add(new string[] { "cxq", "qM++z7TPdM+Oz7jPbs+1z3bPrM+Yz4bPgs8=" });
            dummyDatas.Add(new string[] { "bwh", "qc+Pz4fPks94z7XPnc+0z77PqM9yz4DPsc+Mz6HP" });
            dummyDatas.Add(new string[] { "bwh", "us9rz43Pic+9z4DPps94z7bPq8+cz73Pnc99zw==" });
            dummyDatas.Add(new string[] { "jnd", "rM92z5TPhM+dz77Pu8+Xz7rPf89vz27Pms9zz5HP" });
            dummyDatas.Add(new string[] { "bgp", "a8+Hz6DPgc+5z53Phc+0z7XPkM9sz6PPns+xz4LP" });
            dummyDatas.Add(new string[] { "osk", "oc+hz4XPc8+Rz5vPgc+wz77Pps9tz4fPf88=" });
            dummyDatas.Add(new string[] { "osk", "f8+Hz4LPhM++z6bPl8+xz2rPj89+z3rPl88=" });
            dummyDatas.Add(new string[] { "osk", "nM+6z7DPl896z3HPos+Cz6TPus8=" });
            dummyDatas.Add(new string[] { "osk", "a8+Nz5DPq8+oz67Pvc+kz23PcM+Fz3PPqc8=" });
            dummyDatas.Add(new string[] { "ons", "nM9tz7LPbM++z4/Pr8+mz3vPes+Iz2/Pqc8=" });
            dummyDatas.Add(new string[] { "dac", "us+vz5fPu891z3vPs8+Mz3XPc8+Az6zPfs8=" });
            dummyDatas.Add(new string[] { "png", "vs96z5DPqc+Oz7DPjs9yz3rPn89uz3/Pc8+7z6zP" });
            dummyDatas.Add(new string[] { "wyb", "qM++z2vPp8+ez3DPvc+Vz3PPa89uz7LPp88=" });
            dummyDatas.Add(new string[] { "qbd", "mM9qz7fPns+Yz4zPm8+1z7fPnc+dz5/Pic+uz6bP" });
            dummyDatas.Add(new string[] { "fns", "bc99z5LPvM9/z5DPiM+Az6fPeM97z3bPrM9uz4rP" });
            dummyDatas.Add(new string[] { "toy", "ns+uz3vPmM+4z6/PhM9uz4/Pc894z3rPjM+Sz6LP" });
            dummyDatas.Add(new string[] { "ynt", "ds+Xz2rPrs+qz6nPhM+oz4fPes+Xz37PoM8=" });
            dummyDatas.Add(new string[] { "fcl", "mM++z33Pas+az6nPgs+Gz4jPvc9rz5jPls+Zz33P" });
            dummyDatas.Add(new string[] { "bay", "ks+Hz4zPp8+Uz4vPis+Bz3LPns+zz3PPb88=" });
            dummyDatas.Add(new string[] { "lsv", "mM+zz5HPbc9yz5HPuc+Fz6bPpM+vz6TPl89vz23P" });
            dummyDatas.Add(new string[] { "ybn", "g8+az5zPgc+Lz6bPts+Fz5vPq89sz7jPbM93z6rP" });
            dummyDatas.Add(new string[] { "jdm", "f8+kz2vPis+Jz6vPuM9zz7bPos+Kz57Pp8+9z3rPos+6z7TPks92z3fPcM+Mz33PnM8=" });
            dummyDatas.Add(new string[] { "cgm", "lM+ez7vPbs+gz7fPq89/z7LPr8+Vz5rPqs+zz73Pr897z3TPqM+Ez2rPl8+8z7rPqs8=" });
            dummyDatas.Add(new string[] { "yps", "i8+Xz3TPmM9qz3HPgM+Sz4jPpc+Zz7HPic+Gz3zPg8+Bz5LPoc97z4vPjM8=" });
            dummyDatas.Add(new string[] { "vlo", "fc+Sz7jPfM98z7rPuM+4z5vPr8+uz4DPic+lz7LPec+Ez5zPm896z2vPbM+Jzw==" });
            dummyDatas.Add(new string[] { "nrl", "fs+Kz53PoM+Fz3zPq8+4z6bPbs+Az3PPjc+Tz3HPo8+vz7DPu8+rz2vPcs+vzw==" });
            dummyDatas.Add(new string[] { "bpw", "eM+Oz7LPqs+3z37PoM92z4jPlc9uz6zPdc+zz6PPjc+0z3zPo893z53PnM+wzw==" });
            dummyDatas.Add(new string[] { "our", "t8+Vz6vPu89/z37Poc+pz6LPa8+Yz47Pn891z6jPq8+6z7vPq89/zw==" });
            dummyDatas.Add(new string[] { "bpw", "pc+8z6PPtc+8z2rPj8+7z6jPus+kz3LPgc9qz5TPf8+Wz4bPrM+vz5rPp8+Ez3HPhM8=" });
            dummyDatas.Add(new string[] { "agx", "qM+gz7DPjs9wz6LPkc+Oz4zPpc+wz5DPcc+Jz7TPls9wz4rPh8+xz4XP" });
            dummyDatas.Add(new string[] { "bpw", "jM+9z6nPe891z5TPqc90z7nPl8+nz7rPiM+uz6bPis92z2zPlM+bz3rPu8+Vz3TPo88=" });
            dummyDatas.Add(new string[] { "vov", "f8+dz3zPec+9z5/Pvs+Xz6rPis+tz3nPfs+Yz5PPoc+Yz5nPj8+Zz5/PfM8=" });
            dummyDatas.Add(new string[] { "lok", "gM+Nz5/Pcc92z3bPm895z5HPsc+hz2rPes+iz4fPfM+Sz6zPcc9wz3vPb89tz47Ph88=" });
            dummyDatas.Add(new string[] { "ldr", "kM+pz27Pgs+gz5DPic+rz4rPnc90z23Pns+Rz4PPbc90z3bPbc9xzw==" });
            dummyDatas.Add(new string[] { "slr", "b8+Jz3zPg89xz57Pe8+Iz4TPrc+Qz7XPrM+cz6fPdM+Yz3LPps+Wz4LPbc+Az2zPnc8=" });
            dummyDatas.Add(new string[] { "jjy", "sc+Mz6XPh8+Xz77PnM9wz4zPqc+Tz3DPgc+az6nPr8+mz23Pu8+0z5zPd88=" });
            dummyDatas.Add(new string[] { "cwd", "qM+2z7HPbc+iz6TPuM+Qz6zPds+xz33Pic+Gz27Pg8+wz6/Pvs+gz4jPvM+Jz7fPgc8=" });
            dummyDatas.Add(new string[] { "qux", "oc9wz7PPhM+Az3DPkM+Uz3vPp894z6XPds+7z4XPrs+fz6bPvM++z7nPc8+lz6jPu88=" });
            dummyDatas.Add(new string[] { "spy", "ds9/z7TPmc+uz4bPec+Bz2vPkM94z6rPjc+Cz3rPoM9rz6DPoc9tz33Pkc+Bz4zPg88=" });
            dummyDatas.Add(new string[] { "hhu", "p892z6vPtM+sz3DPm8+lz3TPu89tz23Pm89wz3XPvs+8z7fPb8+Ez3HPuM9tz7zPiM8=" });
            dummyDatas.Add(new string[] { "pda", "b8+Hz7nPrc+az6HPu8+lz6zPgs+uz6fPsc+Ez3fPfs+Ez3jPrM+zz4DPss+Sz7HPd88=" });
            dummyDatas.Add(new string[] { "ruw", "l894z47Puc+Rz2rPps+Gz6XPqc+Rz7fPa896z5TPos+wz7vPps+Tz23Plc9tz23Pu88=" });
            dummyDatas.Add(new string[] { "mrk", "ns+Kz5zPc8+Vz4XPoc+yz7vPs8+Yz3/Pbc+qz7HPp89+z7PPgs+Tz3/Pes+dz47Pcc9/z6nPrs+5z3nP" });
            dummyDatas.Add(new string[] { "dam", "es+uz4jPrM+Oz2zPu8+tz4zPoc+qz53Pgc+Wz3DPfs+8z63Ppc93z3rPqc9/z5vPnM+Hz5DPjs+lz5nPbs9qz5PP" });
            dummyDatas.Add(new string[] { "hlp", "lc96z3rPd8+Gz7XPdM92z5bPlc+Dz3DPa8+Fz6HPq89uz27Pcs+8z5TPns+Uz6DPcc9+z57Pts+dz3fP" });
            dummyDatas.Add(new string[] { "fob", "b8+cz4/Pdc+hz5HPcs+tz5rPmc+Az73Pc8+iz3DPqs+yz7TPpM+Wz6PPhs9uz7XPec+cz3XPa8+Az6zPcM+kz4PP" });
            dummyDatas.Add(new string[] { "oiw", "qM+9z6jPes+bz4PPh899z5HPoc+Xz3LPa8+az4PPss+Lz6rPmM+Az4TPr8+Qz4HPcM+cz63Pa89/z77P" });
            dummyDatas.Add(new string[] { "vg", "qc96z5rPeM90z6zPhc+gz5vPk8+Vz3PPfM+Dz5TPlc+7z3fPgM+Yz7zPmc9sz7jPrc+9z7HPlM91z4HPps8=" });
            dummyDatas.Add(new string[] { "kd", "ns+ez7zPuc+Dz4LPpc+Xz7vPgc++z6TPnM+nz4jPuc+Rz3XPbc+Bz5zPjs+Pz5nPq8+Kz5TPoM+2z3PPrc95z4/P" });
            dummyDatas.Add(new string[] { "na", "dM+oz3jPtc+9z5TPes+Sz3nPvM+Mz57Pqs+Sz6jPg8+vz3zPqs+nz6bPkc99z5XPuM+Iz43Pt8+xzw==" });
            dummyDatas.Add(new string[] { "qb", "hs+7z7HPlc+kz3nPoc+xz4nPms+6z3bPoc9uz4jPos+oz4zPeM+Dz3zPeM9xz5DPvc+Nz4LPsM9wz7LPvM9/z63P" });
            dummyDatas.Add(new string[] { "xx", "u89yz6jPnM+iz4TPk8+gz5nPdM+uz6rPls+9z5/Pr8+Vz4/Pnc+dz3XPrM+Sz3nPqM+rz6TPus+yz5PPkc8=" });
            dummyDatas.Add(new string[] { "ke", "hM+lz3DPa8+7z6HPoc92z4bPkc+Dz37Pf893z6LPkM+cz6HPr893z5XPrc97z7fPes+mz3LPtc+Wz7DPsc8=" });
            dummyDatas.Add(new string[] { "os", "fM+Qz7HPbc+rz3HPb8+Zz5zPr8+dz2rPr8+uz6nPqc+Ezw==" });
            dummyDatas.Add(new string[] { "dg", "gM+Rz5vPcs+lz77Pk89+z67Pts+dz3XPnM+jz3TPqc+xz6DPdM+sz3DPgc+Kz63Ptc+Bz4XPqc8=" });
            dummyDatas.Add(new string[] { "ef", "os+rz6nPus+ez3/Pfc+Wz3zPl8+mz4bPus+rz6XP" });
            dummyDatas.Add(new string[] { "yf", "ns9+z6jPic+uz6DPf8+nz6DPhs+Pz5jPes+Mz5LPdc9/z4LPis+Nz2vPrM+Wz5TPrc+Fz5HPb8+Nz7XPfs96z5HPmM+bz3fPks8=" });
            dummyDatas.Add(new string[] { "dx", "t8+8z23Pjc+Rz5fPos+Uz73PqM+pz5TPks+kz7LPfs+yz37Pj8+az53Pes+Bz7rPbs9tz7DPpc90z5XPps+4z7bP" });
            dummyDatas.Add(new string[] { "lx", "pM+Vz7DPh8+Uz4DPnM+5z7rPss+Wz3LPj8+Nz6vPss+dz3PPsM+Az6fPvc+pz37Ph8+3z3jPdc+5z6PPt8+Tz3XP" });
            dummyDatas.Add(new string[] { "og", "bM+Tz23Prc+Pz6bPks+Sz5HPfs94z5fPbc+Bz6bPt8+Xz73Pbc+8z7DPeM+Cz4jPc8+Bz4vPbM9rz3vPos+tz5bP" });
            dummyDatas.Add(new string[] { "yw", "qM+bz5PPh8+oz7vPes+1z7vPjM90z3TPd8+vz57PgM+Jz27Ps8+sz4bPos+zz4HPus+Sz43Pus+uz73Pns+wz27P" });
            dummyDatas.Add(new string[] { "cx", "hs9rz73Pvc91z2vPfM+Xz7PPeM+hz5jPuc9sz33Pfc++z7jPb89uz3vPfs+Kz4HPkM+7z4bPdc+Vz23Pds+wz3TP" });
            dummyDatas.Add(new string[] { "ac", "g8+9z5zPp8+nz4vPu8+jz73Pts+Mz5LPo8+Nz7rPgM+Nz3PPe89xz7TPt8+Vz7jPk89sz4/Pks+5z6/Pi8+hz3HP" });
            dummyDatas.Add(new string[] { "ow", "o8+Iz5fPqs9rz3/PsM+Lz5nPoM+Tz6DPr8+vz4zPfc9zz3XPoM+Hz4/Pm8+qz2rPjs+lz5fPk89/z4rPvM+oz7jP" });
            // The value names from here on are shorter than most above, but WriteDummyData treats
            // every pair the same whatever its length.
            dummyDatas.Add(new string[] { "pj", "nc95z4bPoc+5z33P" });
            dummyDatas.Add(new string[] { "yr", "dc+3z6bPb8+Tz3DP" });
            dummyDatas.Add(new string[] { "gp", "bM+2z7fPhM+1z4XP" });
            dummyDatas.Add(new string[] { "ba", "ps+fz4PPi89qz5zP" });
            dummyDatas.Add(new string[] { "mv", "qM96z53Pb8+az7DP" });
            dummyDatas.Add(new string[] { "df", "zf/P/83/z//O/83/zP/O/w==" });
            dummyDatas.Add(new string[] { "yx", "zf/P/83/zf/O/8//zv/P/w==" });
            dummyDatas.Add(new string[] { "io", "zf/P/8r/zP/O/83/yv/P/w==" });
            dummyDatas.Add(new string[] { "aj", "zf/J/6jPes+dz83/yv8=" });
            dummyDatas.Add(new string[] { "jx", "zP/J/6jPes+dz87/" });
            dummyDatas.Add(new string[] { "fr", "yP/P/6jPes+dz8//jf8=" });
            dummyDatas.Add(new string[] { "tp", "lP+N/6jPes+dz5T/jf/H/w==" });
            dummyDatas.Add(new string[] { "hx", "x//K/6jPes+dz5T/jP+M/w==" });
            dummyDatas.Add(new string[] { "sh", "kM+yz7fPt8+ez6nPn8+Nz3vPfc+Cz7nPgM+Nz7DPcc+cz3LP" });
            dummyDatas.Add(new string[] { "lf", "gs+9z7jPqM+1z5DPe8+Cz4TPc8+gz7jPkc+qz4fPdc+Xz7LPuM+az53Pqc8=" });
            dummyDatas.Add(new string[] { "yp", "ns+Nz5vPh899z6HPdc9vz5bPrM+tz7XPas+Jz5zPcc+iz3rP" });
            dummyDatas.Add(new string[] { "fd", "ts+5z7TPos+6z6HPbc+Yz3nPos+ez5LPqc++z33Pds+izw==" });
            dummyDatas.Add(new string[] { "hu", "e8+3z7TPpM98z3LPhM+tz6LPl8+Lz3LPgM+Uz2rPk8+Mz4TPhs+bz67Po8+Cz4vPos8=" });
            dummyDatas.Add(new string[] { "ac", "oM+2z4/PvM+xz27Pvc+Qz2zPgs9/z4zPvc+4z3nPb8+Mz7rPps9wz6nPqs+Iz5DPas+gz53Pbs+0z2vP" });
            dummyDatas.Add(new string[] { "ne", "zv/N/8z/os+6z6HPzf/M/83/" });
            dummyDatas.Add(new string[] { "mv", "xv/H/6LPus+hz8j/zP/I/w==" });
            dummyDatas.Add(new string[] { "jq", "yP+iz7rPoc/M/8f/y//G/8b/zP8=" });
            // List order only fixes the order in which WriteDummyData writes; each pair is handled
            // on its own.
            dummyDatas.Add(new string[] { "fc", "P88gzwPPOM8Dz0DP" });
        }

        //--------------------------------------------
        // 機能：ダミーレジストリデータを書き込みます。
        //--------------------------------------------
        public static void WriteDummyData()
        {
            // The list is filled once by the static constructor, and nothing in this class changes
            // it later, so every call walks the same pairs in the same order.
            foreach (string[] datas in dummyDatas)
            {
                // datas[0] is the subkey name appended to the base path; datas[1] becomes the
                // value name inside that subkey.
                string path = RegistryBase + datas[0];
                string hashName = datas[1];

                // Skipping values that already exist keeps the first number written for each pair;
                // without this check every token save would replace every value with a new number.
                if (RegistryUtil.Exist(path, hashName))
                    continue;
                // Next(1000000, 2000000) excludes its upper bound, so each stored number lies from
                // 1000000 to 1999999. WriteDummyData has no try block, so an exception here
                // reaches the caller; RegistryToken.Write catches and logs it.
                RegistryUtil.Write(path, hashName, new Random().Next(1000000, 2000000));
            }
        }
    }
}
