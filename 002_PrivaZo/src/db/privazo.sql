-- Schema of privazo.db, the SQLite database of PrivaZo (cachePath\db\privazo.db).
-- The start creates the database from this file when it is missing. The ten question-catalogue
-- tables at the end are refilled by UpdateFragenCatalog with INSERT ... SELECT *, so an update
-- database must create them with exactly these statements (same columns, same order).

CREATE TABLE modules (id TEXT PRIMARY KEY, image TEXT, caption TEXT, chapter_id TEXT);

CREATE TABLE chapters (id TEXT PRIMARY KEY, module_id TEXT, parent_id TEXT, topic_number INTEGER,
    barcode TEXT, title_de TEXT, title_it TEXT, title_fr TEXT, title_en TEXT, color TEXT, sort INTEGER,
    sort_long TEXT, is_created_by_user INTEGER DEFAULT 0, is_deactivated INTEGER, is_hidden INTEGER DEFAULT 0,
    modified TEXT, fes INTEGER, teacher_default_chapter INTEGER, teacher_mb_chapter INTEGER,
    teacher_wb_chapter INTEGER, teacher_id INTEGER);

CREATE TABLE media_types (id TEXT PRIMARY KEY, type TEXT, caption TEXT);
-- The media types the code looks up by name (own media upload, cards, slide show, cache).
INSERT INTO media_types (id, type, caption) VALUES
    ('1', 'image', 'Bild'), ('2', 'video', 'Video'), ('3', 'pdf', 'PDF'), ('4', 'file', 'Datei'), ('5', 'html', 'HTML');

CREATE TABLE media_elements (id TEXT PRIMARY KEY, barcode TEXT, media_type_id TEXT, chapter_id TEXT,
    teacher_id INTEGER, sort INTEGER DEFAULT 0, is_deactivated INTEGER, is_hidden INTEGER DEFAULT 0,
    is_queued_for_creation INTEGER DEFAULT 0, is_queued_for_deletion INTEGER DEFAULT 0,
    is_deleted INTEGER DEFAULT 0, created_at TEXT, updated_at TEXT);

CREATE TABLE media_element_versions (id INTEGER PRIMARY KEY, media_element_id TEXT, media_type_id TEXT,
    major INTEGER DEFAULT 1, minor INTEGER DEFAULT 0, is_primary INTEGER, related_primary_id TEXT,
    jump_to_media_element_id TEXT,
    title_de TEXT, title_it TEXT, title_fr TEXT, title_en TEXT,
    preview_image_de TEXT, preview_image_it TEXT, preview_image_fr TEXT, preview_image_en TEXT,
    file_path_de TEXT, file_path_it TEXT, file_path_fr TEXT, file_path_en TEXT,
    collection_items_de TEXT, collection_items_it TEXT, collection_items_fr TEXT, collection_items_en TEXT,
    sound_file_de TEXT, sound_file_it TEXT, sound_file_fr TEXT, sound_file_en TEXT,
    cheat_sheet_de TEXT, cheat_sheet_short_de TEXT, is_scrollable INTEGER, switch_seconds INTEGER,
    is_flagged_as_new INTEGER DEFAULT 0, is_archived INTEGER DEFAULT 0, is_published INTEGER DEFAULT 0,
    processed INTEGER DEFAULT 0, created_at TEXT, updated_at TEXT);

CREATE TABLE presentations (id INTEGER PRIMARY KEY, teacher_id INTEGER, name TEXT, module_id TEXT,
    is_temporary INTEGER DEFAULT 1, created_at TEXT, updated_at TEXT);

CREATE TABLE presentation_media (presentation_id INTEGER, media_element_id TEXT, sort INTEGER,
    PRIMARY KEY (presentation_id, media_element_id));

CREATE TABLE notes (id INTEGER PRIMARY KEY, teacher_id INTEGER, media_element_id TEXT, text TEXT,
    created_at TEXT, updated_at TEXT);

CREATE TABLE teacher_favorites (teacher_id INTEGER, media_element_id TEXT,
    PRIMARY KEY (teacher_id, media_element_id));

CREATE TABLE teacher_checked (teacher_id INTEGER, media_element_id TEXT, is_checked INTEGER,
    PRIMARY KEY (teacher_id, media_element_id));

CREATE TABLE teacher_folders (id INTEGER PRIMARY KEY, teacher_id INTEGER, parent_id INTEGER, folder_name TEXT);
-- Ids 1 to 3 stand for the three root folders of the own media (folder1 to folder3, parent_id 1
-- to 3), so the rows below keep them: a teacher's own folders start at 4.
INSERT INTO teacher_folders (id, teacher_id, parent_id, folder_name) VALUES
    (1, 0, 0, 'Eigene Medieninhalte'), (2, 0, 0, 'Weißwand'), (3, 0, 0, 'Magnettafel');

CREATE TABLE teacher_settings (id INTEGER PRIMARY KEY, teacher_id INTEGER, autoplay_videos INTEGER,
    autoplay_audios INTEGER, student_screen_monitor_nr INTEGER, autoplay_collections INTEGER,
    display_presentation_time INTEGER, videos_on_sec_screen_only INTEGER, is_second_screen_open INTEGER,
    font_size_long TEXT, font_size_short TEXT, controls_position TEXT, sp_leftpanel_width REAL,
    sp_bottompanel_height REAL, created_at TEXT, updated_at TEXT);

CREATE TABLE updates_offline (updates_offline_id INTEGER PRIMARY KEY, name TEXT, update_date TEXT,
    update_version TEXT, update_comment TEXT);

-- Question catalogue (replaced as a whole by UpdateFragenCatalog)
CREATE TABLE amtl_subtopic_question (question_id INTEGER, amtl_subtopic_id INTEGER,
    PRIMARY KEY (question_id, amtl_subtopic_id));

CREATE TABLE amtl_subtopics (id INTEGER PRIMARY KEY, amtl_topic_id INTEGER);

CREATE TABLE amtl_topics (id INTEGER PRIMARY KEY);

CREATE TABLE sylevex_subtopic_question (question_id INTEGER, sylevex_subtopic_id INTEGER,
    PRIMARY KEY (question_id, sylevex_subtopic_id));

CREATE TABLE sylevex_subtopics (id INTEGER PRIMARY KEY, sylevex_topic_id INTEGER, title TEXT);

CREATE TABLE sylevex_topics (id INTEGER PRIMARY KEY, fragen_module_id INTEGER, sort INTEGER, title TEXT);

CREATE TABLE fragen_languages (id TEXT PRIMARY KEY);

CREATE TABLE fragen_modules (id INTEGER PRIMARY KEY, parent_id INTEGER, title TEXT);

CREATE TABLE question_texts (question_id INTEGER, fragen_language_id TEXT, question TEXT,
    answers_heading TEXT, caption TEXT, answer_1 TEXT, answer_2 TEXT, answer_3 TEXT,
    text_before_answers TEXT, number_answer_1 TEXT, number_answer_2 TEXT,
    PRIMARY KEY (question_id, fragen_language_id));

CREATE TABLE questions (id INTEGER PRIMARY KEY, modules TEXT, penalty_points INTEGER,
    question_type_id INTEGER, answer_1 INTEGER, answer_2 INTEGER, answer_3 INTEGER,
    number_answer_1 TEXT, number_answer_2 TEXT, amtl_nr TEXT, comment TEXT, sylevex_nr TEXT,
    ref_pkw TEXT, ref_a TEXT, learning_material_id INTEGER, question_status_id INTEGER, created_at TEXT,
    image TEXT DEFAULT '', image_2 TEXT, image_3 TEXT, video TEXT DEFAULT '', video_start_pic TEXT DEFAULT '',
    video_end_pic TEXT DEFAULT '');
