/*
 * Stand-in for the Windows shell's shlwapi.dll, of which the viewer calls AssocQueryString to ask
 * which program opens a file extension. The viewer's App.config maps shlwapi.dll to this library.
 * It looks the program up in this machine's own registry of file types: the extension's MIME type
 * from /etc/mime.types, then that type's command from ~/.mailcap or /etc/mailcap, whose first word
 * is the program. The flags, the kind of string asked for and the verb are not used.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define S_OK 0u
#define E_POINTER 0x80004003u
#define NO_ASSOCIATION 0x80070483u

/* Finds the MIME type of extension (without its dot) in /etc/mime.types. */
static int mime_type(const char *extension, char *type, size_t size)
{
    char line[1024];
    FILE *file = fopen("/etc/mime.types", "r");
    int found = 0;
    if (file == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, file) != NULL)
    {
        char *word = strtok(line, " \t\r\n");
        if (word == NULL || word[0] == '#')
            continue;
        snprintf(type, size, "%s", word);
        while (!found && (word = strtok(NULL, " \t\r\n")) != NULL)
            found = strcasecmp(word, extension) == 0;
    }
    fclose(file);
    return found;
}

/* Finds the program of the first entry for type in one mailcap file. */
static int mailcap_program(const char *path, const char *type, char *program, size_t size)
{
    char line[1024];
    FILE *file = fopen(path, "r");
    int found = 0;
    if (file == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, file) != NULL)
    {
        char *command = strchr(line, ';');
        char *entry = strtok(line, " \t;");
        if (entry == NULL || entry[0] == '#' || command == NULL || strcasecmp(entry, type) != 0)
            continue;
        command = strtok(command + 1, " \t\r\n;");
        if (command != NULL)
        {
            snprintf(program, size, "%s", command);
            found = 1;
        }
    }
    fclose(file);
    return found;
}

unsigned int AssocQueryStringA(unsigned int flags, unsigned int str, const char *assoc, const char *extra,
    char *out, unsigned int *out_length)
{
    char type[256], program[1024], path[1024];
    const char *home = getenv("HOME");
    int found = 0;
    (void)flags; (void)str; (void)extra;
    if (out_length == NULL || *out_length == 0)
        return E_POINTER;
    out[0] = '\0';
    if (assoc[0] == '.')
        assoc++;
    if (mime_type(assoc, type, sizeof type))
    {
        if (home != NULL)
        {
            snprintf(path, sizeof path, "%s/.mailcap", home);
            found = mailcap_program(path, type, program, sizeof program);
        }
        if (!found)
            found = mailcap_program("/etc/mailcap", type, program, sizeof program);
    }
    if (!found)
        return NO_ASSOCIATION;
    if (strlen(program) + 1 > *out_length)
    {
        *out_length = strlen(program) + 1;
        return E_POINTER;
    }
    strcpy(out, program);
    *out_length = strlen(program) + 1;
    return S_OK;
}
