/*
 * kernel32 stand-in for Mono on Linux: not Windows' kernel32, only the three private-profile
 * functions that ZalneNex's Utility.Ini calls through DllImport("kernel32"), built into
 * libkernel32.so. They work on INI files as Windows does for those calls: sections and keys
 * match without regard to case, a write creates the file, section or key where missing, a null
 * value removes the key and a null key removes the section. Mono hands strings over as UTF-8.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    char **lines;
    int count;
} Ini;

static char *trim(char *text)
{
    char *end;
    while (*text == ' ' || *text == '\t')
        text++;
    end = text + strlen(text);
    while (end > text && (end[-1] == ' ' || end[-1] == '\t'))
        *--end = '\0';
    return text;
}

static void insert(Ini *ini, int at, char *line)
{
    ini->lines = realloc(ini->lines, (ini->count + 1) * sizeof(char *));
    memmove(ini->lines + at + 1, ini->lines + at, (ini->count - at) * sizeof(char *));
    ini->lines[at] = line;
    ini->count++;
}

static void load(Ini *ini, const char *path)
{
    FILE *file = fopen(path, "rb");
    char *text, *line, *next;
    long size;
    ini->lines = NULL;
    ini->count = 0;
    if (!file)
        return;
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    fseek(file, 0, SEEK_SET);
    text = calloc(size + 1, 1);
    size = (long)fread(text, 1, size, file);
    fclose(file);
    text[size] = '\0';
    for (line = text; line && (*line || line < text + size); line = next)
    {
        next = strchr(line, '\n');
        if (next)
            *next++ = '\0';
        if (*line && line[strlen(line) - 1] == '\r')
            line[strlen(line) - 1] = '\0';
        insert(ini, ini->count, strdup(line));
    }
    free(text);
}

static int save(Ini *ini, const char *path)
{
    FILE *file = fopen(path, "wb");
    int i;
    if (!file)
        return 0;
    for (i = 0; i < ini->count; i++)
        fprintf(file, "%s\r\n", ini->lines[i]);
    return fclose(file) == 0;
}

static void release(Ini *ini)
{
    int i;
    for (i = 0; i < ini->count; i++)
        free(ini->lines[i]);
    free(ini->lines);
}

static void erase(Ini *ini, int from, int to)
{
    int i;
    for (i = from; i < to; i++)
        free(ini->lines[i]);
    memmove(ini->lines + from, ini->lines + to, (ini->count - to) * sizeof(char *));
    ini->count -= to - from;
}

static int is_section(const char *line)
{
    while (*line == ' ' || *line == '\t')
        line++;
    return *line == '[';
}

/* The line of the section's header, or -1. */
static int find_section(Ini *ini, const char *section)
{
    int i;
    for (i = 0; i < ini->count; i++)
    {
        char *copy = strdup(ini->lines[i]), *name = trim(copy), *close = strchr(name, ']');
        int found = *name == '[' && close && (*close = '\0', strcasecmp(trim(name + 1), section) == 0);
        free(copy);
        if (found)
            return i;
    }
    return -1;
}

/* The line after the section's last line. */
static int section_end(Ini *ini, int header)
{
    int i = header + 1;
    while (i < ini->count && !is_section(ini->lines[i]))
        i++;
    return i;
}

/* The line of the key within [from, to), or -1. */
static int find_key(Ini *ini, int from, int to, const char *key)
{
    int i;
    for (i = from; i < to; i++)
    {
        char *copy = strdup(ini->lines[i]), *equals = strchr(copy, '=');
        int found = equals && (*equals = '\0', strcasecmp(trim(copy), key) == 0);
        free(copy);
        if (found)
            return i;
    }
    return -1;
}

/* The value of section/key copied into a new string, or NULL where it is missing. */
static char *read_value(const char *section, const char *key, const char *path)
{
    Ini ini;
    char *value = NULL;
    int header, line;
    if (!section || !key || !path)
        return NULL;
    load(&ini, path);
    header = find_section(&ini, section);
    line = header < 0 ? -1 : find_key(&ini, header + 1, section_end(&ini, header), key);
    if (line >= 0)
        value = strdup(trim(strchr(ini.lines[line], '=') + 1));
    release(&ini);
    return value;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    Ini ini;
    int header, end, line, changed = 0, ok = 1;
    if (!section || !path)
        return 0;
    load(&ini, path);
    header = find_section(&ini, section);
    end = header < 0 ? -1 : section_end(&ini, header);
    line = header < 0 || !key ? -1 : find_key(&ini, header + 1, end, key);
    if (!key)
    {
        if (header >= 0)
            erase(&ini, header, end), changed = 1;
    }
    else if (!value)
    {
        if (line >= 0)
            erase(&ini, line, line + 1), changed = 1;
    }
    else
    {
        char *entry = malloc(strlen(key) + strlen(value) + 2);
        sprintf(entry, "%s=%s", key, value);
        if (line >= 0)
        {
            free(ini.lines[line]);
            ini.lines[line] = entry;
        }
        else if (header >= 0)
        {
            while (end > header + 1 && *trim(ini.lines[end - 1]) == '\0')
                end--;
            insert(&ini, end, entry);
        }
        else
        {
            char *title = malloc(strlen(section) + 3);
            sprintf(title, "[%s]", section);
            insert(&ini, ini.count, title);
            insert(&ini, ini.count, entry);
        }
        changed = 1;
    }
    if (changed)
        ok = save(&ini, path);
    release(&ini);
    return ok;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
    char *value = read_value(section, key, path);
    const char *text = value ? value : def ? def : "";
    int length = (int)strlen(text);
    if (size <= 0)
    {
        free(value);
        return 0;
    }
    if (length > size - 1)
        length = size - 1;
    memcpy(buffer, text, length);
    buffer[length] = '\0';
    free(value);
    return length;
}

int GetPrivateProfileInt(const char *section, const char *key, int def, const char *path)
{
    char *value = read_value(section, key, path), *digit;
    int result = 0;
    if (!value)
        return def;
    for (digit = value; *digit >= '0' && *digit <= '9'; digit++)
        result = result * 10 + (*digit - '0');
    free(value);
    return result;
}
