/*
 * Reads and writes the administrator authentication file, which holds seven user/password entries,
 * and moves an old-format file to the new one. A file is a ten-byte header followed by a body. The
 * header holds the four UTF-8 bytes of ".cif", a major and a minor version byte, and a four-byte
 * sum of the body bytes. The body is the entries serialized as XML by AuthDataXMLV100 or
 * AuthDataXMLV200, encrypted as a string through AESCryptographyManager with a key chosen by that
 * type, and stored as UTF-8. Callers pick the file with ExistFile and pass its result to Load,
 * while Save always writes BootAdmin2.cif in the V200 form. The _fileVerID field routes
 * InitializeData, GetBodyData and SetBodyData to the V100 or V200 helpers, so it must be set
 * before any of them runs.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using Lorvolin.Bus.AdminConsole.AcSettingCtrl;
using System.Xml;
using System.Xml.Serialization;
using Lorvolin.Bus.AdminConsole.AcCommon;
using static Lorvolin.Bus.AdminConsole.AcCommon.AESCryptographyManager;

namespace Lorvolin.Bus.AdminConsole.AcForms
{
    /// <summary>
    /// Holds the authentication entries in memory as UserPass properties and does the file I/O; the
    /// XML classes below only carry the entries between these properties and the encrypted body
    /// bytes.
    /// </summary>
    public class AuthenticationDataClass
    {

        #region enum
        /// <summary>
        /// 処理結果コード
        /// </summary>
        public enum RetCode
        {
            /// <summary>
            /// OK
            /// </summary>
            Ok = 0,
            /// <summary>
            /// エラー
            /// </summary>
            Error = 1,
            /// <summary>
            /// ファイルIOエラー
            /// </summary>
            FileIOErr = 2,
        }
        /// <summary>
        /// Byte offsets into the header as Save writes it and Load checks it; the body starts at
        /// offset HeaderSize, 10, right after the four checksum bytes.
        /// </summary>
        public enum HeaderIndex
        {
            /// <summary>拡張子1</summary>
            Extension1 = 0,
            /// <summary>拡張子2</summary>
            Extension2 = 1,
            /// <summary>拡張子3</summary>
            Extension3 = 2,
            /// <summary>拡張子4</summary>
            Extension4 = 3,
            /// <summary>メジャーバージョン</summary>
            MajorVer = 4,
            /// <summary>マイナーバージョン</summary>
            MinorVer = 5,
            /// <summary>チェックサム1</summary>
            CheckSum1 = 6,
            /// <summary>チェックサム2</summary>
            CheckSum2 = 7,
            /// <summary>チェックサム3</summary>
            CheckSum3 = 8,
            /// <summary>チェックサム4</summary>
            CheckSum4 = 9,
            /// <summary>ヘッダサイズ</summary>
            HeaderSize = 10,
        }
        #endregion enum

        #region const

        //ver.4.39
        public static string FILENAME = "BootAdmin.cif";               //管理者認証ファイル名
        /// <summary>
        /// Name of the file that Save writes and DeleteFile removes; Load reads it when given
        /// File_BootAdmin2.
        /// </summary>
        public static string FILENAME_2 = "BootAdmin2.cif";             //管理者認証ファイル(AES対応)名
        /// <summary>
        /// Its UTF-8 bytes are the four identifier bytes at the start of every file; Load compares
        /// them one by one against offsets 0 to 3.
        /// </summary>
        private static string EXTENSION = ".cif";                       //拡張子：CryptIF

        /// <summary>
        /// Returned by ExistFile and passed to Load to choose which file to read and whether to
        /// migrate it.
        /// </summary>
        public enum BootAdminFileType
        {
            File_BootAdmin,
            File_BootAdmin2,
            /// <summary>
            /// Load keeps FILENAME for this value but sets no migration, so an existing
            /// BootAdmin.cif would be read with the current-format decoding.
            /// </summary>
            File_BootNotExists
        }
        /// <summary>
        /// Version bytes indexed by FileVerID: entry 0 for V100, entry 1 for V200. Both rows hold 1
        /// and 0, so Save writes 1.0, and DecideFileVer matches 1.0 at index 0.
        /// </summary>
        private static byte[] MAJORVER = new byte[2] { 1, 1 };
        private static byte[] MINORVER = new byte[2] { 0, 0 };

        /// <summary>
        /// The non-negative values double as indexes into MAJORVER and MINORVER and are kept in
        /// _fileVerID as int.
        /// </summary>
        public enum FileVerID
        {
            /// <summary>不明</summary>
            UnKnown = -1,
            /// <summary>元祖</summary>
            V100 = 0,
            /// <summary>AES対応後</summary>
            V200 = 1,
        }

        #endregion const

        #region フィールド

        //ver.4.39
        private int _fileVerID;
        // Save's result for BootAdmin2.cif when an old file is migrated. Load keeps the old file
        // unless it is Ok.
        private int _versionUpSaveResult;

        #endregion フィールド
        #region プロパティ

        // PSSCT
        public UserPass PSSCT { get; set; }

        // カメラ
        public UserPass Camera { get; set; }

        // HCM
        public UserPass HCM { get; set; }

        // レコーダー
        public UserPass Recorder { get; set; }

        // レコーダーNX
        public UserPass RecNX { get; set; }
        
        // その他
        public UserPass Others { get; set; }

        public UserPass ExtKeyIssue { get; set; }
        
        // 最終異常テキスト
        public string LastErrText { get; set; }
        #endregion プロパティ

        #region コンストラクタ

        /// <summary>
        /// Compared against the first four bytes of a loaded file; it is built from the same
        /// constant that Save writes, so the two stay in step.
        /// </summary>
        private byte[] FileIdentifierArray =  System.Text.Encoding.UTF8.GetBytes(EXTENSION);

        /// <summary>
        ///   デフォルトコンストラクタ
        /// </summary>
        public AuthenticationDataClass()
        {
            // Runs first and gives every entry an empty UserPass with _fileVerID at V200, for
            // which its InitializeData call does nothing.
            InitAuthenticationDataClassV200();
            // ver.4.39
            _fileVerID = (int)FileVerID.V100;
            PSSCT = new UserPass();
            Camera = new UserPass(DevSettingData.USERID_DEFAULT_CAMERA, DevSettingData.PASSWORD_DEFAULT_CAMERA);  //ver.5.9.1
            HCM = new UserPass(DevSettingData.USERID_DEFAULT_HCM, DevSettingData.PASSWORD_DEFAULT_HCM);         //ver.5.9.1
            Recorder = new UserPass(DevSettingData.USERID_DEFAULT_RECORDER, DevSettingData.PASSWORD_DEFAULT_RECORDER);   //ver.5.9.1
            RecNX = new UserPass();         //ver.5.9.1
            Others = new UserPass(DevSettingData.USERID_DEFAULT_OTHER, DevSettingData.PASSWORD_DEFAULT_OTHER);  //ver.5.9.1
            ExtKeyIssue = new UserPass();
            LastErrText = string.Empty; //ver.5.7.9

            InitializeData();
        }

        /// <summary>
        ///   認証データクラスのコンストラクタ(ver2.0)
        /// </summary>
        private void InitAuthenticationDataClassV200()
        {
            // ver.4.39
            _fileVerID = (int)FileVerID.V200;
            PSSCT = new UserPass();
            Camera = new UserPass();
            HCM = new UserPass();
            Recorder = new UserPass();   //ver.5.9.1
            RecNX = new UserPass();         //ver.5.9.1
            Others = new UserPass();  //ver.5.9.1
            ExtKeyIssue = new UserPass();


            InitializeData();
        }
        #endregion コンストラクタ

        #region 公開関数

        /// <summary>
        /// 認証データクラスのInitialize
        /// </summary>
        public void InitializeData()
        {
            // Only V100 has initialization work; V200, UnKnown and any other value leave the
            // entries as they are.
            switch (_fileVerID)
            {
                case (int)FileVerID.V100:
                    InitializeV100();
                    break;

                case (int)FileVerID.V200:
                case (int)FileVerID.UnKnown:
                default:
                    break;
            }

        }

        /// <summary>
        /// Builds the encrypted body bytes for the current _fileVerID and returns null for UnKnown
        /// or any unlisted value. Save sets V200 before calling it, so it always gets a body there.
        /// </summary>
        public byte[] GetBodyData()
        {
            byte[] result = null;
            switch (_fileVerID)
            {
                case (int)FileVerID.V100:
                    result = GetBodyDataV100();
                    break;

                case (int)FileVerID.V200:
                    result = GetBodyDataV200();
                    break;
                case (int)FileVerID.UnKnown:
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Parses body bytes into the entries for the current _fileVerID. versionUp matters only
        /// for V200, where it selects the old-format decoding and the migration save. UnKnown
        /// leaves the entries untouched.
        /// </summary>
        public void SetBodyData(byte[] bodyArray, bool versionUp)
        {
            //データはXMLなので、認証データのオブジェクトに変換する
            switch (_fileVerID)
            {
                case (int)FileVerID.V100:
                    SetBodyDataV100(bodyArray);
                    break;

                case (int)FileVerID.V200:
                    SetBodyDataV200(bodyArray, versionUp);
                    break;
                case (int)FileVerID.UnKnown:
                default:
                    break;
            }
            
        }
        #endregion 公開関数

        #region 外部関数(認証ファイルのロード/セーブ)

        /// <summary>
        /// 指定したパスから認証ファイル(.CIF)をロードする。
        /// </summary>
        /// <param name="path">認証ファイルの保存されているパス</param>
        /// <returns>処理結果(true:成功, false:失敗)</returns>
        public bool Load(string path, BootAdminFileType adminFileType)
        {
            // Returns true once the file passes every header check and its body is read, even if a
            // migration save failed. Returns false when the file is missing or shorter than the
            // header, or has the wrong identifier, an unknown version or a checksum mismatch.
            bool isVersionUp = false;

            //Ver2.0
            //通常読みこみ時は、BootAdmin2.cif
            //なければ、BootAdmin.cifを読み込み、BootAdmin2.cifに保存する
            string fileName = FILENAME;
            // Only the old file triggers migration; any value other than the two file types keeps
            // FILENAME with isVersionUp false.
            if (adminFileType == BootAdminFileType.File_BootAdmin)
            {
                isVersionUp = true;
            }
            else if (adminFileType == BootAdminFileType.File_BootAdmin2)
            {
                isVersionUp = false;
                fileName = FILENAME_2;
            }

            string fullPath = Path.Combine(path, fileName);
            
            if (File.Exists(fullPath))
            {
                using FileStream fstream = new FileStream(fullPath, FileMode.Open, FileAccess.Read);
                // Checked before the header reads below so that they stay within the array.
                if (fstream.Length < FileHeader.HeaderSize)
                {
                    // ファイルサイズがヘッダサイズより小さい。
                    fstream.Close();
                    return false;
                }

                //ファイル取得
                byte[] fileData = new byte[fstream.Length];
                // The whole file is read into memory, and the header and body are then taken from
                // fileData.
                fstream.Read(fileData, 0, fileData.Length);
                fstream.Close();

                //拡張子、バージョンの読み込み
                //ヘッダ部分比較
                for (int i = 0; i <= (int)HeaderIndex.Extension4; i++)
                {
                    // Offsets 0 to 3 must equal the UTF-8 bytes of ".cif" exactly.
                    if (FileIdentifierArray[i] != fileData[i])
                    {
                        return false; //ファイル識別子が異常
                    }
                }
                //ファイルバージョン判定
                DecideFileVer(fileData[(int)HeaderIndex.MajorVer], fileData[(int)HeaderIndex.MinorVer]);
                // DecideFileVer sets UnKnown unless the two version bytes equal a row of
                // MAJORVER/MINORVER; with both rows at 1.0, only major 1 with minor 0 passes.
                if (_fileVerID == (int)FileVerID.UnKnown)
                {
                    //ファイルバージョンが不明
                    return false;
                }

                //データ部取得
                byte[] data = new byte[fileData.Length - FileHeader.HeaderSize];
                int j = 0;
                // Copies everything after the ten header bytes; a file of exactly header size
                // yields an empty body.
                for (int i = (int)HeaderIndex.HeaderSize; i < fileData.Length; i++)
                {
                    data[j++] = fileData[i];
                }

                //チェックサム
                int calcCheckSum = CalcCheckSum(data, data.Length);
                // Reads offsets 6 to 9 the same way Save wrote them with BitConverter.GetBytes.
                // Example: a body of bytes 10, 20 and 255 sums to 285, so the stored Int32 must
                // also be 285.
                int fileCheckSum = BitConverter.ToInt32(fileData, (int)HeaderIndex.CheckSum1);
                if (fileCheckSum != calcCheckSum)
                {
                    // チェックサムエラー
                    return false;
                }

                // DecideFileVer reports V100 for every accepted file because both version rows are
                // 1.0. Forcing V200 routes SetBodyData to SetBodyDataV200, whose versionUp flag
                // then picks the old Key0 decoding or the Key5 one.
                _fileVerID = (int)FileVerID.V200;   //仮にファイルIDをV2.0にして変数にセットする
                // When isVersionUp is true, this call converts the entries and writes
                // BootAdmin2.cif through Save before returning. The old file is deleted below only
                // when that save succeeded; otherwise it stays, LastErrText holds the error, and
                // the migration runs again on the next start.
                SetBodyData(data, isVersionUp);

                //ファイルが旧形式だった場合は、新形式ファイルにセーブしなおして、旧ファイルを削除する
                if (isVersionUp && _versionUpSaveResult == (int)RetCode.Ok)
                {
                    // A failed delete is ignored. The old file then stays, ExistFile keeps
                    // reporting File_BootAdmin, and the next load migrates again.
                    try
                    {
                        File.Delete(fullPath);
                    }
                    catch
                    {
                    }
                    // Reloads the entries from the new file under path; its return value is not
                    // checked, and this call still returns true. The migration save in
                    // TakeInDataV200 wrote to SharedInstance.AppDataPath, while this reload reads
                    // path.
                    Load(path, BootAdminFileType.File_BootAdmin2);
                }
            }
            else
            {
                // ファイルが存在しない。
                return false;
            }
            return true;
        }

        /// <summary>
        /// 認証ファイルの書き込み
        /// </summary>
        /// <param name="path">認証ファイルの保存されているパス</param>
        /// <returns>処理結果(RetCode)</returns>
        public int Save(string path)
        {
            // Every save uses the V200 layout and key, and _fileVerID stays V200 afterwards, so
            // later GetBodyData and SetBodyData calls also take the V200 path.
            _fileVerID = (int)FileVerID.V200;//ver.4.40 AESバージョンでセーブする
            int result = (int)RetCode.Ok;

            // Directory creation and GetBodyData run outside the try below, so their exceptions
            // reach the caller instead of becoming a RetCode.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }


            //ver.4.40 body部分の暗号化を行うように変更。
            //データ部
            byte[] srcBodyData = GetBodyData();

            //ファイル取得
            byte[] fileData = new byte[FileHeader.HeaderSize + srcBodyData.Length];

            //ファイル生成
            int i = 0;
            //ファイル識別子
            foreach (byte item in System.Text.Encoding.UTF8.GetBytes(EXTENSION))
            {
                // Offsets 0 to 3 hold the identifier bytes, the same ones Load checks through
                // FileIdentifierArray.
                fileData[i++] = item;
            }

            //メジャーバージョン
            fileData[i++] = MAJORVER[_fileVerID];

            //マイナーバージョン
            fileData[i++] = MINORVER[_fileVerID];

            //データ部
            int checkSum = CalcCheckSum(srcBodyData, srcBodyData.Length);
            // The sum of the body bytes exactly as written, which Load recomputes from the body
            // and compares; it takes offsets 6 to 9.
            byte[] checkSumArray = BitConverter.GetBytes(checkSum);
            foreach (byte item in checkSumArray)
            {
                fileData[i++] = item;
            }

            //体
            foreach (byte item in srcBodyData)
            {
                // The body starts at offset 10, right after the checksum, matching
                // HeaderIndex.HeaderSize.
                fileData[i++] = item;
            }

            // Always BootAdmin2.cif, whatever file was loaded; FileMode.Create replaces an
            // existing file.
            string fullPath = Path.Combine(path, FILENAME_2);

            try
            {
                using Stream stream = new FileStream(fullPath, FileMode.Create, FileAccess.Write);
                stream.Write(fileData, 0, fileData.Length);
                stream.Close();
            }
            catch (IOException ex)
            {
                // IOException is caught before Exception because it derives from it. It maps to
                // FileIOErr (2) and anything else maps to Error (1), with LastErrText keeping the
                // message in both cases.
                result = (int)RetCode.FileIOErr;
                LastErrText = ex.Message;   //ver.5.7.9
            }
            catch (Exception ex)
            {
                result = (int)RetCode.Error;
                LastErrText = ex.Message;   //ver.5.7.9
            }
            // Ok (0) only when the write completed; the migration in Load deletes the old file
            // only on this value.
            return result;
        }

        /// <summary>
        /// Reports which file Load should read. The old BootAdmin.cif wins when both exist, so a
        /// leftover old file is migrated again and replaces BootAdmin2.cif.
        /// </summary>
        public BootAdminFileType ExistFile(string path)
        {
            BootAdminFileType result = BootAdminFileType.File_BootNotExists;
            //Ver2.0
            //BootAdmin.cif もしくは、BootAdmin2.cifが存在していたらOK
            if (File.Exists(System.IO.Path.Combine(path, FILENAME)))
            {
                result = BootAdminFileType.File_BootAdmin;
            }
            else if (File.Exists(System.IO.Path.Combine(path, FILENAME_2)))
            {
                result = BootAdminFileType.File_BootAdmin2;
            }
            return result;
        }

        /// <summary>
        /// Removes only BootAdmin2.cif, and File.Delete does nothing when that file is absent; an
        /// old BootAdmin.cif is left in place.
        /// </summary>
        public void DeleteFile(string path)
        {
            string fullPath = Path.Combine(path, FILENAME_2);
            File.Delete(fullPath);
        }
        #endregion 外部関数(認証ファイルのロード/セーブ)

        #region 内部関数(認証ファイルのロード/セーブ)

        /// <summary>
        /// チェックサムの算出
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private int CalcCheckSum(byte[] data, int length)
        {
            // ファイルデータからチェックサムを計算
            int sum = 0;
            // A plain byte sum over the first length bytes, so an empty body gives 0. Both callers
            // pass the full array length, and a larger length would throw.
            for (int i = 0; i < length; i++)
            {
                sum += data[i];
            }

            return sum;
        }

        /// <summary>
        /// バージョン判定
        /// </summary>
        /// <param name="majorVer"></param>
        /// <param name="minorVer"></param>
        private void DecideFileVer(byte majorVer, byte minorVer)
        {
            // Reset first so that a header matching no row reads as UnKnown instead of keeping the
            // previous version.
            _fileVerID = (int)FileVerID.UnKnown;

            // Scans the version rows in order and stops at the first match, so with equal rows
            // index 0 (V100) wins. Example: bytes 1 and 0 give V100, while bytes 2 and 0 leave
            // UnKnown.
            for (int fileID = 0; fileID < MAJORVER.Count(); fileID++)
            {
                if (MAJORVER[fileID] == majorVer  &&
                    MINORVER[fileID] == minorVer)
                {
                    _fileVerID = fileID;
                    break;
                }
            }
        }

        #endregion 内部関数(認証ファイルのロード/セーブ)

        #region 内部関数




        #region V200の関数

        /// <summary>
        /// FileVer2.0のデータの初期化
        /// </summary>
        public void InitializeV200()
        {
            // Clears the entries by copying in a new AuthDataXMLV200 with versionUp false, so no
            // conversion and no save happen.
            AuthDataXMLV200 authData = new AuthDataXMLV200();
            TakeInDataV200(authData, false);  //ver.5.0.0
        }

        /// <summary>
        /// FileVer2.0のBodyデータを取得する
        /// </summary>
        public byte[] GetBodyDataV200()
        {
            // Takes a copy of the current entries, which ConvertToByte serializes as
            // AuthDataXMLV200 XML and encrypts with Key5.
            AuthDataXMLV200 authData = MakeDataV200();
            return authData.ConvertToByte<AuthDataXMLV200>();
        }

        /// <summary>
        /// FileVer2.0のBodyデータを認証データクラスにセットする
        /// </summary>
        /// <param name="bodyArray"></param>
        public void SetBodyDataV200(byte[] bodyArray, bool versionUp)  //ver.5.0.0
        {
            //バージョンアップしたほうやどうかで、XMLのオブジェクトを変えて逆シリアライズする。


            //バージョンアップ時は、暗号化キーも違うので、デコード時のオブジェクトを変更する
            AuthDataXMLV100 authData;
            // A migrated body is old-format and encrypted with Key0, and AuthDataV1ToV2 later
            // decodes its entries with Key1; a current body uses Key5.
            if (versionUp)
            {
                authData = new AuthDataXMLV100();
                authData.ConverToXML<AuthDataXMLV100>(bodyArray);
            }
            else
            {
                // A V200 object held in a V100 variable; TakeInDataV200 reads only the base-class
                // properties.
                authData = new AuthDataXMLV200();
                authData.ConverToXML<AuthDataXMLV200>(bodyArray);

            }
            TakeInDataV200(authData, versionUp);
        }


        /// <summary>
        /// FileVer2.0のデータを認証データに詰め込む
        /// </summary>
        /// <returns></returns>
        private AuthDataXMLV200 MakeDataV200()
        {

            // Copies each entry's strings into a new XML object, so serializing it leaves the live
            // properties alone.
            AuthDataXMLV200 authData = new AuthDataXMLV200();
            authData.PSSCT.User = PSSCT.User;
            authData.PSSCT.Password = PSSCT.Password;

            //カメラ
            authData.Camera.User = Camera.User;
            authData.Camera.Password = Camera.Password;

            //HCM
            authData.HCM.User = HCM.User;
            authData.HCM.Password = HCM.Password;

            //レコーダ
            authData.Recorder.User = Recorder.User;
            authData.Recorder.Password = Recorder.Password;

            //レコーダNX
            authData.RecNX.User = RecNX.User;
            authData.RecNX.Password = RecNX.Password;

            //その他
            authData.Others.User = Others.User;
            authData.Others.Password = Others.Password;

            //ExtKeyIssue
            authData.ExtKeyIssue.User = ExtKeyIssue.User;
            authData.ExtKeyIssue.Password = ExtKeyIssue.Password;


            return authData;
        }

        /// <summary>
        /// 認証ファイルからデータを読み込んで、認証データに詰めこむ
        /// </summary>
        /// <param name="authData"></param>
        private void TakeInDataV200(AuthDataXMLV100 authData, bool versionUp)   //ver.5.0.0
        {
            // Conversion happens before the copy, so the properties receive the converted values,
            // which the Save below then writes.
            if (versionUp)
            {
                //デコードは上で終わっているので、エンコードして、V2のShiftJIS/AESの認証ファイルに保存しなおす
                authData = AuthDataV1ToV2(authData);
            }


            //PSSCT
            PSSCT.User = authData.PSSCT.User;
            PSSCT.Password = authData.PSSCT.Password;

            //カメラ
            Camera.User = authData.Camera.User;
            Camera.Password = authData.Camera.Password;

            //HCM
            HCM.User = authData.HCM.User;
            HCM.Password = authData.HCM.Password;

            //Recorder
            Recorder.User = authData.Recorder.User;
            Recorder.Password = authData.Recorder.Password;

            //レコーダNX
            RecNX.User = authData.RecNX.User;
            RecNX.Password = authData.RecNX.Password;

            //その他
            Others.User = authData.Others.User;
            Others.Password = authData.Others.Password;

            //ExtKeyIssue
            ExtKeyIssue.User = authData.ExtKeyIssue.User;
            ExtKeyIssue.Password = authData.ExtKeyIssue.Password;


            //ver.5.0.0 ShiftJIS/AES対応バージョンのV1認証ファイルが読み込まれた場合は、新ファイル名でセーブし直し、古いファイルは削除する
            if (versionUp)
            {
                // Writes to SharedInstance.AppDataPath, not to the folder passed to Load; Load
                // uses the kept result to decide whether to delete the old file.
                _versionUpSaveResult = Save(SharedInstance.AppDataPath);
            }
        }

        /// <summary>
        /// Builds new-format entries from old ones by decoding each with Key1. PSSCT is then
        /// replaced by authentication hashes, while the others stay decoded. An entry whose User is
        /// null or empty stays empty, password included.
        /// </summary>
        private AuthDataXMLV200 AuthDataV1ToV2(AuthDataXMLV100 authData)
        {
            AuthDataXMLV200 newData = new AuthDataXMLV200();

            AESCryptographyManager cryptoMng = new AESCryptographyManager();
            //まずせっかく読み込んだV1ファイルをデコード
            //PSSCT
            if(!string.IsNullOrEmpty(authData.PSSCT.User))
            {
                // PSSCT is decoded in place in the input object before hashing, so authData holds
                // the decoded values afterwards.
                authData.PSSCT.User = cryptoMng.Decode(authData.PSSCT.User, KeyID.Key1);
                authData.PSSCT.Password = cryptoMng.Decode(authData.PSSCT.Password, KeyID.Key1);

                //ver.5.9.1 以下の周辺の処理をハッシュに戻す(Key<-Hash)
                newData.PSSCT.User = cryptoMng.GenerateAuthenticationHash(authData.PSSCT.User);
                // Only PSSCT is hashed; the other entries are written decoded, inside the body
                // that Save encrypts with Key5.
                newData.PSSCT.Password = cryptoMng.GenerateAuthenticationHash(authData.PSSCT.Password);
            }

            //Camera
            if (!string.IsNullOrEmpty(authData.Camera.User))
            {
                newData.Camera.User = cryptoMng.Decode(authData.Camera.User, KeyID.Key1);
                newData.Camera.Password = cryptoMng.Decode(authData.Camera.Password, KeyID.Key1);

            }

            //HCM
            if (!string.IsNullOrEmpty(authData.HCM.User))
            {
                newData.HCM.User = cryptoMng.Decode(authData.HCM.User, KeyID.Key1);
                newData.HCM.Password = cryptoMng.Decode(authData.HCM.Password, KeyID.Key1);
            }

            //Recorder
            if (!string.IsNullOrEmpty(authData.Recorder.User))
            {
                newData.Recorder.User = cryptoMng.Decode(authData.Recorder.User, KeyID.Key1);
                newData.Recorder.Password = cryptoMng.Decode(authData.Recorder.Password, KeyID.Key1);
            }

            //RecNX
            if (!string.IsNullOrEmpty(authData.RecNX.User))
            {
                newData.RecNX.User = cryptoMng.Decode(authData.RecNX.User, KeyID.Key1);
                newData.RecNX.Password = cryptoMng.Decode(authData.RecNX.Password, KeyID.Key1);
            }

            //Others
            if (!string.IsNullOrEmpty(authData.Others.User))
            {
                newData.Others.User = cryptoMng.Decode(authData.Others.User, KeyID.Key1);
                newData.Others.Password = cryptoMng.Decode(authData.Others.Password, KeyID.Key1);
            }

            //ExtKeyIssue
            if (!string.IsNullOrEmpty(authData.ExtKeyIssue.User))
            {
                newData.ExtKeyIssue.User = cryptoMng.Decode(authData.ExtKeyIssue.User, KeyID.Key1);
                newData.ExtKeyIssue.Password = cryptoMng.Decode(authData.ExtKeyIssue.Password, KeyID.Key1);
            }


            return newData;
        }

        #endregion V200の関数


        #region V100の関数

        //ver.5.9.1 シフトJIS/AESに対応させるため旧ファイルオンリー対応の関数は_v100suffixをつける(6つ)



        /// <summary>
        /// FileVer1.0のデータの初期化
        /// </summary>
        public void InitializeV100()
        {
            // Resets every entry to the empty strings of a new AuthDataXMLV100; InitializeData
            // calls it when _fileVerID is V100.
            AuthDataXMLV100 authData = new AuthDataXMLV100();
            TakeInDataV100(authData);
        }

        /// <summary>
        /// FileVer1.0のBodyデータを取得する
        /// </summary>
        public byte[] GetBodyDataV100()
        {
            AuthDataXMLV100 authData = MakeDataV100();
            // Serialized as AuthDataXMLV100 and encrypted with Key0; Save never takes this path
            // because it sets V200 first.
            return authData.ConvertToByte<AuthDataXMLV100>();
        }

        /// <summary>
        /// FileVer1.0のBodyデータを認証データクラスにセットする
        /// </summary>
        /// <param name="bodyArray"></param>
        public void SetBodyDataV100(byte[] bodyArray)
        {
            //データはXMLなので、認証データのオブジェクトに変換する
            AuthDataXMLV100 authData = new AuthDataXMLV100();
            // Decodes with Key0 and deserializes. No Key1 decoding or hashing happens here, so
            // entries keep their stored form.
            authData.ConverToXML<AuthDataXMLV100>(bodyArray);
            TakeInDataV100(authData);
        }

        /// <summary>
        /// 認証ファイルからデータを読み込んで、認証データに詰めこむ
        /// </summary>
        /// <param name="authData"></param>
        private void TakeInDataV100(AuthDataXMLV100 authData)
        {
            //PSSCT
            PSSCT.User = authData.PSSCT.User;
            PSSCT.Password = authData.PSSCT.Password;

            //カメラ
            Camera.User = authData.Camera.User;
            Camera.Password = authData.Camera.Password;

            //HCM
            HCM.User = authData.HCM.User;
            HCM.Password = authData.HCM.Password;

            //レコーダ
            Recorder.User = authData.Recorder.User;
            Recorder.Password = authData.Recorder.Password;

            //レコーダNX
            RecNX.User = authData.RecNX.User;
            RecNX.Password = authData.RecNX.Password;

            //その他
            Others.User = authData.Others.User;
            Others.Password = authData.Others.Password;

            //ExtKeyIssue
            ExtKeyIssue.User = authData.ExtKeyIssue.User;
            ExtKeyIssue.Password = authData.ExtKeyIssue.Password;
        }

        /// <summary>
        /// FileVer1.0のデータを認証データに詰め込む
        /// </summary>
        /// <returns></returns>
        private AuthDataXMLV100 MakeDataV100()
        {

            AuthDataXMLV100 authData = new AuthDataXMLV100();
            authData.PSSCT.User = PSSCT.User;
            authData.PSSCT.Password = PSSCT.Password;

            //カメラ
            authData.Camera.User = Camera.User;
            authData.Camera.Password = Camera.Password;

            //HCM
            authData.HCM.User = HCM.User;
            authData.HCM.Password = HCM.Password;

            //レコーダ
            authData.Recorder.User = Recorder.User;
            authData.Recorder.Password = Recorder.Password;

            //レコーダNX
            authData.RecNX.User = RecNX.User;
            authData.RecNX.Password = RecNX.Password;

            //その他
            authData.Others.User = Others.User;
            authData.Others.Password = Others.Password;

            //ExtKeyIssue
            authData.ExtKeyIssue.User = ExtKeyIssue.User;
            authData.ExtKeyIssue.Password = ExtKeyIssue.Password;


            return authData;
        }
        #endregion V100の関数
        #endregion 内部関数
    }

    #region clasaforXML
    /// <summary>
    /// Same XML root and elements as the base class; ConverToXML and ConvertToByte choose Key5 for
    /// this type instead of Key0.
    /// </summary>
    [XmlRoot("Authentication")]
    public class AuthDataXMLV200: AuthDataXMLV100
    {
        //AESクラス
        public AuthDataXMLV200()
        {
            PSSCT = new UserPass();
            Camera = new UserPass();
            HCM = new UserPass();
            Recorder = new UserPass();
            RecNX = new UserPass();
            Others = new UserPass();
            ExtKeyIssue = new UserPass();
            cryptoMng = new AESCryptographyManager();
        }

    }

    /// <summary>
    /// The body's XML shape is one element per entry, each a UserPass with User and Password.
    /// cryptoMng is not public, so XmlSerializer leaves it out.
    /// </summary>
    [XmlRoot("Authentication")]
    public class AuthDataXMLV100
    {
        protected AESCryptographyManager cryptoMng;

        // PSSCT
        [XmlElement("PSSCT")]
        public UserPass PSSCT { get; set; }

        // カメラ
        [XmlElement("Camera")]
        public UserPass Camera { get; set; }

        //HCM
        [XmlElement("HCM")]
        public UserPass HCM { get; set; }

        // レコーダー
        [XmlElement("Recorder")]
        public UserPass Recorder { get; set; }

        // レコーダーNX
        [XmlElement("RecNX")]
        public UserPass RecNX { get; set; }

        // その他
        [XmlElement("Others")]
        public UserPass Others { get; set; }

        [XmlElement("ExtKeyIssue")]
        public UserPass ExtKeyIssue { get; set; }

        /// <summary>
        /// Deserialization builds through this constructor, so an entry element missing from the
        /// XML leaves an empty UserPass rather than null.
        /// </summary>
        public AuthDataXMLV100()
        {
            PSSCT = new UserPass();
            Camera = new UserPass();
            HCM = new UserPass();
            Recorder = new UserPass();
            RecNX = new UserPass();
            Others = new UserPass();
            ExtKeyIssue = new UserPass();
            cryptoMng = new AESCryptographyManager();
        }

        /// <summary>
        /// Copies all seven entries from a deserialized object into this one. Any T that is neither
        /// class leaves tmpAuthData as a new empty object, so every entry becomes empty strings.
        /// </summary>
        public void ImportData<T>(T authData)
        {
            AuthDataXMLV100 tmpAuthData = new AuthDataXMLV100();
            // AuthDataXMLV200 derives from AuthDataXMLV100, so both branches yield the same
            // base-typed reference.
            if (authData is AuthDataXMLV200)
            {
                tmpAuthData = (AuthDataXMLV200)(object)authData;
            }
            else if (authData is AuthDataXMLV100)
            {
                tmpAuthData = (AuthDataXMLV100)(object)authData;
            }
            //PSSCT
            PSSCT.User = tmpAuthData.PSSCT.User;
            PSSCT.Password = tmpAuthData.PSSCT.Password;

            //カメラ
            Camera.User = tmpAuthData.Camera.User;
            Camera.Password = tmpAuthData.Camera.Password;

            //HCM
            HCM.User = tmpAuthData.HCM.User;
            HCM.Password = tmpAuthData.HCM.Password;

            //Recorder
            Recorder.User = tmpAuthData.Recorder.User;
            Recorder.Password = tmpAuthData.Recorder.Password;

            //RecNX
            RecNX.User = tmpAuthData.RecNX.User;
            RecNX.Password = tmpAuthData.RecNX.Password;

            //その他
            Others.User = tmpAuthData.Others.User;
            Others.Password = tmpAuthData.Others.Password;

            //ExtKeyIssue
            ExtKeyIssue.User = tmpAuthData.ExtKeyIssue.User;
            ExtKeyIssue.Password = tmpAuthData.ExtKeyIssue.Password;
        }
        /// <summary>
        /// Body bytes are the UTF-8 text of an encrypted string. T picks the key (Key5 for
        /// AuthDataXMLV200, Key0 for AuthDataXMLV100) and the XML type to deserialize, and the
        /// result is copied into this object.
        /// </summary>
        public void ConverToXML<T>(byte[] byteArray)
        {
            string decString = System.Text.Encoding.UTF8.GetString(byteArray);

            string unsecureString = string.Empty;
            Type bodyType = typeof(T);
            // An exact type comparison, so each class matches only its own branch; any other T
            // leaves unsecureString empty.
            if (bodyType == typeof(AuthDataXMLV200))
            {
                unsecureString = cryptoMng.Decode(decString, KeyID.Key5); //ver.5.9.1
            }
            else if (bodyType == typeof(AuthDataXMLV100))
            {
                unsecureString = cryptoMng.Decode(decString, KeyID.Key0);
            }

            using (StringReader sr = new StringReader(unsecureString))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                // ImportData copies into this instance, so the caller reads the entries from the
                // object it called on.
                T authData = (T)serializer.Deserialize(sr);
                ImportData(authData);
            }
        }

        /// <summary>
        /// The reverse of ConverToXML: serializes this object as T, encrypts the XML string with
        /// the key for T, and returns its UTF-8 bytes.
        /// </summary>
        public byte[] ConvertToByte<T>()
        {
            using (MemoryStream stm = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // Each caller passes the object's own type: MakeDataV200 results go with
                // AuthDataXMLV200 and MakeDataV100 results with AuthDataXMLV100.
                serializer.Serialize(stm, this);
                string formXMLToStr = System.Text.Encoding.UTF8.GetString(stm.ToArray());

                // Key0 is the default, so any T other than AuthDataXMLV200 is encrypted the old
                // way.
                KeyID cryptKey = KeyID.Key0;
                Type bodyType = typeof(T);
                if (bodyType == typeof(AuthDataXMLV200))
                {
                    cryptKey = KeyID.Key5; //ver.5.9.1
                }
                string encodeStr = cryptoMng.Encode("", formXMLToStr, cryptKey);

                return System.Text.Encoding.UTF8.GetBytes(encodeStr);
            }
        }
    }

    /// <summary>
    /// One user/password pair, serialized as User and Password elements.
    /// </summary>
    [XmlRoot("UserPass")]
    public class UserPass
    {
        private string _user;
        private string _password;

        [XmlElement("User")]
        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        [XmlElement("Password")]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Starts with empty strings rather than null, which the IsNullOrEmpty checks in
        /// AuthDataV1ToV2 treat as an empty entry.
        /// </summary>
        public UserPass()
        {
            User = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// Stores both values as given, without encoding or checks.
        /// </summary>
        public UserPass(string cryptoUser, string cryptPassword)
        {
            _user = cryptoUser;
            _password = cryptPassword;
        }
    }
    #endregion clasaforXML
}
