/* The Windows call GetPrivateProfileString for the tests under Mono, which loads it as kernel32:
   the value of a key in a section of an INI file, or the default; UTF-16 text, ASCII content, and
   the file's Windows path separators read as this system's. */
#include <stdio.h>
#include <string.h>
#include <stdint.h>

static void narrow(const uint16_t *text, char *out, size_t size)
{
    size_t i = 0;
    for (; text != NULL && text[i] != 0 && i < size - 1; i++)
    {
        out[i] = (char)text[i];
    }
    out[i] = 0;
}

int GetPrivateProfileStringW(const uint16_t *section, const uint16_t *key, const uint16_t *def, uint16_t *result, int size, const uint16_t *file)
{
    char wanted[256], name[256], path[1024], line[1024], value[1024];
    int inSection = 0, length = 0;
    narrow(section, wanted, sizeof wanted);
    narrow(key, name, sizeof name);
    narrow(file, path, sizeof path);
    for (char *separator = strchr(path, '\\'); separator != NULL; separator = strchr(separator, '\\'))
    {
        *separator = '/';
    }
    narrow(def, value, sizeof value);
    FILE *ini = fopen(path, "r");
    if (ini != NULL)
    {
        while (fgets(line, sizeof line, ini) != NULL)
        {
            line[strcspn(line, "\r\n")] = 0;
            if (line[0] == '[')
            {
                inSection = strncmp(line + 1, wanted, strlen(wanted)) == 0 && line[1 + strlen(wanted)] == ']';
            }
            else if (inSection && strncmp(line, name, strlen(name)) == 0 && line[strlen(name)] == '=')
            {
                strcpy(value, line + strlen(name) + 1);
                break;
            }
        }
        fclose(ini);
    }
    for (; value[length] != 0 && length < size - 1; length++)
    {
        result[length] = (unsigned char)value[length];
    }
    result[length] = 0;
    return length;
}
