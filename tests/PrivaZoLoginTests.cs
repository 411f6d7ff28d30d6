/*
 * Tests of loading the users file and of logIn, which fills Globals with the user, the teacher's
 * settings, the checked media and the module grants. Each test runs with its cache folder as the
 * current directory, because pwn.dat is written and read there by relative path. A test writes the
 * users file, loads it with loadUsers and then calls logIn; its assertions read the Globals and
 * the database rows that the login leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaZo.Classes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start and the login on a fresh cache folder, which is also the working directory that
    /// holds pwn.dat.
    /// </summary>
    [Collection("Globals")]
    public class PrivaZoLoginTests : PrivaZoDbTest
    {
        /// <summary>
        /// A field initializer runs before any constructor, including the base one, so this
        /// captures the directory from before the test changed it.
        /// </summary>
        private readonly string cwd = Environment.CurrentDirectory;

        public PrivaZoLoginTests()
        {
            Environment.CurrentDirectory = dir;
        }

        public override void Dispose()
        {
            // The old directory is restored before base.Dispose deletes the folder, because
            // Windows refuses to delete a process's current directory.
            Environment.CurrentDirectory = cwd;
            base.Dispose();
        }

        /// <summary>
        /// A users file with the administrator (as an older file holds him) and teacher 2 (added
        /// as AddEditTeacher does), written to pwn.dat and loaded.
        /// </summary>
        private static void loadUsersFile()
        {
            // The administrator has empty login and pass and signs in through secondlogin and
            // secondpass, stored as the MD5 of MainPass joined to "-chefpass". The teacher's pass
            // comes from HashPassword.
            Globals.Zip("<users>" +
                "<user login=\"\" firstname=\"\" lastname=\"\" pass=\"\" id=\"1\" isadmin=\"1\" secondlogin=\"chef\" secondpass=\"" + Globals.CreateMD5(Globals.MainPass + "-chefpass") + "\" photo=\"\" username=\"\" usersurname=\"\"/>" +
                "<user login=\"mueller\" firstname=\"Hans\" lastname=\"Müller\" pass=\"" + Globals.HashPassword("geheim1") + "\" id=\"2\" isadmin=\"0\" secondlogin=\"\" secondpass=\"\" photo=\"\" username=\"\" usersurname=\"\"/>" +
                "</users>", "pwn.dat", "pwn.xml");
            Globals.loadUsers();
        }

        [Fact]
        public void Login_AsTeacher_FillsTheGlobalsAndCreatesHisSettings()
        {
            loadUsersFile();
            // Checked media are stored for teachers 2 and 3; after teacher 2 logs in, only m1 may
            // appear in checkedMedia.
            Globals.db.Execute("INSERT INTO teacher_checked (teacher_id, media_element_id, is_checked) VALUES (2, 'm1', 1), (3, 'm2', 1)");

            // "Mueller" with a capital letter matches the stored login "mueller", while
            // teacherName keeps the stored spelling.
            Assert.True(Globals.logIn("Mueller", "geheim1"));

            Assert.Equal(2, Globals.DbUserList.Count);
            Assert.Equal("Hans", Globals.currentUser.firstname);
            Assert.False(Globals.currentUser.isadmin);
            Assert.Equal("2", Globals.teacherID);
            Assert.Equal("mueller", Globals.teacherName);
            Assert.Equal("", Globals.AdminLogin);
            Assert.Equal("m1", Assert.Single(Globals.checkedMedia).media_element_id);
            // With no settings row yet, logIn inserts one with defaults: display_presentation_time
            // 1, which gives isShowClock 1, videos playing on their own, and a note font size of
            // 14.
            Dictionary<string, string> settings = Assert.Single(Globals.db.Execute("SELECT * FROM teacher_settings WHERE teacher_id=2"));
            Assert.Equal("1", settings["display_presentation_time"]);
            Assert.Equal(1, Globals.isShowClock);
            Assert.Equal(1, Globals.isAutoPlayVideos);
            Assert.Equal("14", Globals.NoteFontSizeLong);
            // the password is stored salted: the same password hashes differently each time
            Assert.NotEqual(Globals.HashPassword("geheim1"), Globals.currentUser.pass);
        }

        [Fact]
        public void Login_ReadsTheTeachersSavedSettingsWithoutAddingARow()
        {
            loadUsersFile();
            // Saved values differ from the defaults so that each flag can be traced to its column
            // in the assertion below.
            Globals.db.Execute("INSERT INTO teacher_settings (teacher_id, autoplay_videos, autoplay_audios, student_screen_monitor_nr, autoplay_collections, display_presentation_time, " +
                "videos_on_sec_screen_only, is_second_screen_open, font_size_long, sp_leftpanel_width, sp_bottompanel_height, created_at, updated_at) " +
                "VALUES (2, 0, 1, 2, 1, 0, 1, 1, '18', 0, 0, datetime('now'), datetime('now'))");

            Assert.True(Globals.logIn("mueller", "geheim1"));

            Assert.Single(Globals.db.Execute("SELECT * FROM teacher_settings WHERE teacher_id=2"));
            // display_presentation_time 0 gives isShowClock 0 and autoplay_videos 0 gives
            // isAutoPlayVideos 0. autoplay_audios, videos_on_sec_screen_only and
            // is_second_screen_open are 1 and give the other three flags.
            Assert.Equal(new[] { 0, 0, 1, 1, 1 }, new[] { Globals.isShowClock, Globals.isAutoPlayVideos, Globals.isAutoPlaySound, Globals.isVideoPlayOnlyInSecondScreen, Globals.isSecondScreenOpen });
            Assert.Equal("18", Globals.NoteFontSizeLong);
        }

        [Fact]
        public void Login_WithWrongOrEmptyInput_Fails()
        {
            loadUsersFile();
            // currentUser is cleared so the final assertion shows that no failed attempt sets a
            // user.
            Globals.currentUser = null;

            Assert.False(Globals.logIn("mueller", "geheim2"));
            Assert.False(Globals.logIn("mueller", ""));
            Assert.False(Globals.logIn("", "geheim1"));
            // The administrator's login and pass fields are both empty in the file, so an empty
            // login with an empty password must not match them.
            Assert.False(Globals.logIn("", ""));
            // a teacher's password doesn't open the administrator's login, nor the other way round
            Assert.False(Globals.logIn("chef", "geheim1"));
            Assert.False(Globals.logIn("mueller", "chefpass"));
            Assert.Null(Globals.currentUser);
        }

        [Fact]
        public void Login_AsAdministrator_UsesSecondLoginAndSecondPass()
        {
            loadUsersFile();

            Assert.True(Globals.logIn("chef", "chefpass"));

            Assert.True(Globals.currentUser.isadmin);
            Assert.Equal("1", Globals.teacherID);
            Assert.Equal("chef", Globals.AdminLogin);
            // AdminPassword keeps the password as typed, not its hash.
            Assert.Equal("chefpass", Globals.AdminPassword);
        }

        [Fact]
        public void Login_GrantsNoModulesWithoutTheDongle()
        {
            loadUsersFile();
            // The grants are filled in as if left from an earlier session. With no dongle present,
            // logIn must take e8078e21 out of every list and empty the quoted id list.
            Globals.accessedIDS = new Dictionary<string, List<string>> { { "test", new List<string> { "e8078e21" } } };
            Globals.sAccessedIDS = "'e8078e21'";

            Assert.True(Globals.logIn("mueller", "geheim1"));

            Assert.DoesNotContain(Globals.accessedIDS, kvp => kvp.Value.Contains("e8078e21"));
            Assert.Equal("", Globals.sAccessedIDS);
        }

        [Fact]
        public void Login_OffersTheQuestionCatalogueOnceTheDatabaseHoldsOne()
        {
            loadUsersFile();
            Assert.True(Globals.logIn("mueller", "geheim1"));
            // showFragenInMenu is worked out again at each login: it is false while the question
            // tables are empty and true once a module and a topic exist.
            Assert.False(Globals.showFragenInMenu);

            // what UpdateFragenCatalog copies in: modules and their topics
            Globals.db.Execute("INSERT INTO fragen_modules (id, parent_id, title) VALUES (1, NULL, 'Grundstoff')");
            Globals.db.Execute("INSERT INTO sylevex_topics (id, fragen_module_id, sort, title) VALUES (5, 1, 1, 'Vorfahrt')");
            Assert.True(Globals.logIn("mueller", "geheim1"));
            Assert.True(Globals.showFragenInMenu);
        }

        [Fact]
        public void LoadUsers_WithoutPwnDat_GivesTheDefaultAdministrator()
        {
            // No pwn.dat exists in the new folder, so loadUsers falls back to a single default
            // administrator who signs in as admin with the password privazo.
            Globals.loadUsers();

            Assert.True(Assert.Single(Globals.DbUserList).isadmin);
            Assert.True(Globals.logIn("admin", "privazo"));
            Assert.Equal("admin", Globals.teacherName);
        }
    }
}
